/*
 * Checks one device's credentials over CGI and reports the result on the row and in two reactive
 * flags. UpdateState picks the username and password: the shared values when the row selects them,
 * otherwise the row's own. It validates their format, then chains asynchronous calls: it reads the
 * mic-information group and writes its MicDescription back unchanged as an authenticated probe. If
 * the probe succeeds, it reads the application group to see whether the device is still in initial
 * setup. An Unauthorized probe is retried once with the built-in initial credentials, and every
 * ending path writes the row status, sets IsFinishCgiPassword and invokes the callback stored by
 * the last UpdateState.
 */
using System.Collections.Generic;
using System.Net;
using System.Reactive.Disposables;
using System.Text.RegularExpressions;
using Norvilia.Services;
using Reactive.Bindings.Extensions;

namespace Norvilia.Models
{
    /// <summary>
    /// The managers and the finish callback live in fields, so each step of a check uses the ones
    /// set by the most recent UpdateState.
    /// </summary>
    public class SearchCgiPasswordRowModel
    : System.IDisposable
    {
        readonly CommonPasswordModel _commonCryptokeyModel;
        readonly CompositeDisposable _disposables = new CompositeDisposable();

        /// <summary>
        /// Cleared by UpdateState and created by InitInq and InitSet, so each check gets managers
        /// bound to its own address and credentials. SetInitialPassword can switch their
        /// credentials partway through the chain.
        /// </summary>
        AsCgiManagerInq _cgiInq;
        AsCgiManagerSet _cgiSet;
        /// <summary>
        /// Stored by UpdateState and called at the end of every path, right after
        /// IsFinishCgiPassword turns true.
        /// </summary>
        System.Action _callbackFinish;

        /// <summary>
        /// Timeout given to every manager this class creates.
        /// </summary>
        const int KTimeout = 1000;

        readonly string KMessage_IpAddressIsnotAccessible = "IP address is not accessible.";
        readonly string KMessage_CryptokeyIsIncorrect = "Username and Password do not match.";

        readonly string KMessage_Uninitialized = "Uninitialized";
        readonly string KMessage_ErrorResponse = "Error response";
        readonly string KMessage_BadResponse = "Bad response";
        readonly string KMessage_OK = "OK";
        readonly string KMessage_ValidationFail = "Invalid entry";

        /// <summary>
        /// Credentials for the single retry made after the probe write is rejected with
        /// Unauthorized.
        /// </summary>
        const string KUserInitialUsername = "admin";
        const string KUserInitialCryptokey = "Admin_1234";

        public SearchCgiPasswordRowModel(CommonPasswordModel commonCryptokeyModel)
        {
            _commonCryptokeyModel = commonCryptokeyModel;

            // Both flags notify only on real changes and replay their current value to new
            // subscribers; disposing the class disposes them through _disposables.
            IsSuccessCgiPassword = new Reactive.Bindings.ReactiveProperty<bool>(false, Reactive.Bindings.ReactivePropertyMode.DistinctUntilChanged | Reactive.Bindings.ReactivePropertyMode.RaiseLatestValueOnSubscribe).AddTo(_disposables);
            IsSuccessCgiPassword.Value = false;

            IsFinishCgiPassword = new Reactive.Bindings.ReactiveProperty<bool>(false, Reactive.Bindings.ReactivePropertyMode.DistinctUntilChanged | Reactive.Bindings.ReactivePropertyMode.RaiseLatestValueOnSubscribe).AddTo(_disposables);
            IsFinishCgiPassword.Value = false;
        }

            void System.IDisposable.Dispose()
        {
            _disposables.Dispose();
        }

        /// <summary>
        /// Becomes true only when the whole chain succeeds and the device reports it is past
        /// initial setup; read it after IsFinishCgiPassword turns true.
        /// </summary>
        public Reactive.Bindings.ReactiveProperty<bool> IsSuccessCgiPassword { get; set; }
        public Reactive.Bindings.ReactiveProperty<bool> IsFinishCgiPassword { get; set; }

        public void UpdateState(SearchListSecondInfo secondInfo, System.Action callbackFinish)
        {
            // Flags are cleared before the asynchronous chain starts; because of
            // DistinctUntilChanged, a flag that is already false raises nothing.
            IsSuccessCgiPassword.Value = false;
            IsFinishCgiPassword.Value = false;

            // Clearing the managers makes InitInq and InitSet build new ones for this address and
            // these credentials instead of reusing the previous check's.
            _cgiInq = null;
            _cgiSet = null;

            var ipAddress = secondInfo.IpAddress.Value;

            // IsSelected picks the shared credential from CommonPasswordModel; otherwise the text
            // typed into the row is used.
            var username = secondInfo.Username.IsSelected.Value ?
                _commonCryptokeyModel.Username() :
                secondInfo.Username.Raw.Value;

            var password = secondInfo.Password.IsSelected.Value ?
                _commonCryptokeyModel.Cryptokey() :
                secondInfo.Password.Raw.Value;

            _callbackFinish = callbackFinish;

            // When validation fails, ValidationCheck has already finished the check and called the
            // callback synchronously, so nothing is sent to the device.
            if (ValidationCheck(secondInfo, username, password))
            {
                UpdateStateMain(ipAddress, username, password, secondInfo);
            }
        }

        /// <summary>
        /// Both managers must exist before the first request, because later steps in the chain use
        /// _cgiSet and _cgiInq without creating them.
        /// </summary>
        private void UpdateStateMain(string ipAddress, string user, string pass, SearchListSecondInfo secondInfo)
        {
            InitInq(ipAddress, user, pass);
            InitSet(ipAddress, user, pass);

            TryInq_MicInformation(secondInfo);
        }

        private void InitInq(string ipAddress, string user, string pass)
        {
            var timeout = KTimeout;

            if (_cgiInq == null)
            {
                _cgiInq = new AsCgiManagerInq(ipAddress, timeout, user, pass);
            }
        }

        protected void InitSet(string ipAddress, string user, string pass)
        {
            var timeout = KTimeout;

            if (_cgiSet == null)
            {
                _cgiSet = new AsCgiManagerSet(ipAddress, timeout, user, pass);
            }
        }

        private void TryInq_MicInformation(SearchListSecondInfo secondInfo)
        {
            var reqGroup = "mic-information";

            // The reply arrives through the callback, so this method returns before the device
            // answers.
            _cgiInq.Inq(reqGroup, (HttpStatusCode statusCode, Dictionary<string, string> dic) =>
            {
                ResponceForInqMicInformation(statusCode, dic, secondInfo);
            });
        }

        /// <summary>
        /// A reply without MicDescription ends the check as Bad response; otherwise the value read
        /// here is the one written back by the probe.
        /// </summary>
        private void SetForInqMicInformation(Dictionary<string, string> dic, SearchListSecondInfo secondInfo)
        {
            var description = (string)null;

            if (dic.ContainsKey("MicDescription")) { description = dic["MicDescription"]; }

            if (description != null)
            {
                TryByUserPassword(secondInfo, description);
            }
            else
            {
                secondInfo.Status.Value = KMessage_BadResponse;
                secondInfo.StatusIsOK.Value = false;

                IsFinishCgiPassword.Value = true; _callbackFinish();
            }
        }

        /// <summary>
        /// Writes the device's own description back, so a successful write changes nothing but
        /// proves the credentials may modify settings.
        /// </summary>
        private void TryByUserPassword(SearchListSecondInfo secondInfo, string description)
        {
            var reqCmd = "MicDescription";

            _cgiSet.Set(reqCmd, description, (HttpStatusCode statusCode) =>
            {
                ResponceForUserPassword(statusCode, secondInfo, description);
            });
        }

        /// <summary>
        /// Switches both managers, so after a successful retry the application inquiry also runs
        /// with the initial credentials.
        /// </summary>
        private void SetInitialPassword()
        {
            var username = KUserInitialUsername;
            var cryptokey = KUserInitialCryptokey;

            _cgiInq.SetUserPath(username, cryptokey);
            _cgiSet.SetUserPath(username, cryptokey);
        }

        /// <summary>
        /// Same write as TryByUserPassword; only the reply handler differs, so a second
        /// Unauthorized ends the chain instead of retrying again.
        /// </summary>
        private void TryByInitialPassword(SearchListSecondInfo secondInfo, string description)
        {
            var reqCmd = "MicDescription";

            _cgiSet.Set(reqCmd, description, (HttpStatusCode statusCode) =>
            {
                ResponceForInitialPassword(statusCode, secondInfo);
            });
        }

        private void TryInq_Application(SearchListSecondInfo secondInfo)
        {
            var reqGroup = "application";

            _cgiInq.Inq(reqGroup, (HttpStatusCode statusCode, Dictionary<string, string> dic) =>
            {
                ResponceForInqApplication(statusCode, dic, secondInfo);
            });
        }

        /// <summary>
        /// CurrentApp is read as comma-separated text, and its second field decides the outcome. If
        /// that field is initialsetup, the row shows Uninitialized and IsSuccessCgiPassword stays
        /// false; any other value gives OK and success.
        /// </summary>
        private void ConfirmInitialized(Dictionary<string, string> dic, SearchListSecondInfo secondInfo)
        {
            if (!dic.ContainsKey("CurrentApp"))
            {
                secondInfo.Status.Value = KMessage_BadResponse;
                secondInfo.StatusIsOK.Value = false;

                IsFinishCgiPassword.Value = true; _callbackFinish();
                return;
            }

            var appStatus = dic["CurrentApp"].Split(',')[1];

            if (appStatus == "initialsetup")
            {
                secondInfo.Status.Value = KMessage_Uninitialized;
                secondInfo.StatusIsOK.Value = false;
            }
            else
            {
                secondInfo.Status.Value = KMessage_OK;
                secondInfo.StatusIsOK.Value = true;

                IsSuccessCgiPassword.Value = true;
            }

            IsFinishCgiPassword.Value = true; _callbackFinish();
        }

        /// <summary>
        /// RequestTimeout is reported as an unreachable address; any other non-OK code becomes
        /// Error response.
        /// </summary>
        private void ResponceForInqMicInformation(HttpStatusCode statusCode, Dictionary<string, string> dic, SearchListSecondInfo secondInfo)
        {
            if (statusCode == HttpStatusCode.OK)
            {
                SetForInqMicInformation(dic, secondInfo);
                return;
            }
            else
            if (statusCode == HttpStatusCode.RequestTimeout)
            {
                secondInfo.Status.Value = KMessage_IpAddressIsnotAccessible;
            }
            else
            {
                secondInfo.Status.Value = KMessage_ErrorResponse;
            }

            secondInfo.StatusIsOK.Value = false;

            IsFinishCgiPassword.Value = true; _callbackFinish();
        }

        /// <summary>
        /// Unauthorized here does not fail the check; it switches to the initial credentials and
        /// repeats the probe write.
        /// </summary>
        private void ResponceForUserPassword(HttpStatusCode statusCode, SearchListSecondInfo secondInfo, string description)
        {
            if (statusCode == HttpStatusCode.OK)
            {
                TryInq_Application(secondInfo);
                return;
            }
            else
            if (statusCode == HttpStatusCode.Unauthorized)
            {
                SetInitialPassword();
                TryByInitialPassword(secondInfo, description);
                return;
            }
            else
            if (statusCode == HttpStatusCode.RequestTimeout)
            {
                secondInfo.Status.Value = KMessage_IpAddressIsnotAccessible;
            }
            else
            {
                secondInfo.Status.Value = KMessage_ErrorResponse;
            }

            secondInfo.StatusIsOK.Value = false;

            IsFinishCgiPassword.Value = true; _callbackFinish();
        }

        /// <summary>
        /// Unauthorized on the retry means neither the given nor the initial credentials were
        /// accepted, so it is reported as a username and password mismatch.
        /// </summary>
        private void ResponceForInitialPassword(HttpStatusCode statusCode, SearchListSecondInfo secondInfo)
        {
            if (statusCode == HttpStatusCode.OK)
            {
                TryInq_Application(secondInfo);
                return;
            }
            else
            if (statusCode == HttpStatusCode.Unauthorized)
            {
                secondInfo.Status.Value = KMessage_CryptokeyIsIncorrect;
            }
            else
            if (statusCode == HttpStatusCode.RequestTimeout)
            {
                secondInfo.Status.Value = KMessage_IpAddressIsnotAccessible;
            }
            else
            {
                secondInfo.Status.Value = KMessage_ErrorResponse;
            }

            secondInfo.StatusIsOK.Value = false;

            IsFinishCgiPassword.Value = true; _callbackFinish();
        }

        private void ResponceForInqApplication(HttpStatusCode statusCode, Dictionary<string, string> dic, SearchListSecondInfo secondInfo)
        {
            if (statusCode == HttpStatusCode.OK)
            {
                ConfirmInitialized(dic, secondInfo);
                return;
            }
            else
            if (statusCode == HttpStatusCode.RequestTimeout)
            {
                secondInfo.Status.Value = KMessage_IpAddressIsnotAccessible;
            }
            else
            {
                secondInfo.Status.Value = KMessage_ErrorResponse;
            }

            secondInfo.StatusIsOK.Value = false;

            IsFinishCgiPassword.Value = true; _callbackFinish();
        }

        /// <summary>
        /// Turns a format failure into a finished check: the status, StatusIsOK, the finish flag
        /// and the callback are all set before returning false.
        /// </summary>
        private bool ValidationCheck(SearchListSecondInfo secondInfo, string username, string password)
        {
            if (ValidationCheckMain(secondInfo, username, password))
            {
                return true;
            }
            else
            {
                secondInfo.Status.Value = KMessage_ValidationFail;
                secondInfo.StatusIsOK.Value = false;

                IsFinishCgiPassword.Value = true; _callbackFinish();
                return false;
            }
        }

        /// <summary>
        /// Short-circuits, so the password is not checked when the username already fails.
        /// </summary>
        private bool ValidationCheckMain(SearchListSecondInfo secondInfo, string username, string password)
        {
            if (!UsernameValidationCheck(secondInfo, username)) { return false; }

            return PasswordValidationCheck(secondInfo, password);
        }

        private bool UsernameValidationCheck(SearchListSecondInfo secondInfo, string username)
        {
            var flag = UsernameValidationCheckMain(username);

            if (!flag)
            {
                secondInfo.Status.Value = KMessage_ValidationFail;
            }

            return flag;
        }

        private bool UsernameValidationCheckMain(string username)
        {
            // Accepts 5 to 16 characters drawn from ASCII letters, digits and the listed symbols.
            // For example, "abcd" (4 characters) fails, as does any string containing a space or a
            // non-ASCII letter.
            var regex = new Regex(@"^([a-zA-Z0-9!$%'()=\-~\^|@`\[{}\]_\/?<>+*.]{5,16})$");
            return regex.IsMatch(username);
        }

        private bool PasswordValidationCheck(SearchListSecondInfo secondInfo, string password)
        {
            var flag = PasswordValidationCheckMain(password);

            if (!flag)
            {
                secondInfo.Status.Value = KMessage_ValidationFail;
            }

            return flag;
        }

        /// <summary>
        /// Both tests must pass: first the character set and length, then the mix of character
        /// types.
        /// </summary>
        private bool PasswordValidationCheckMain(string password)
        {
            if (!PasswordValidationCheck_Regex(password)) { return false; }

            return PasswordValidationCheck_MixCharType(password);
        }

        private bool PasswordValidationCheck_Regex(string password)
        {
            // Same character set as the username, but 8 to 64 characters long.
            var regex = new Regex(@"^([a-zA-Z0-9!$%'()=\-~\^|@`\[{}\]_\/?<>+*.]{8,64})$");
            return regex.IsMatch(password);
        }

        /// <summary>
        /// Requires at least one uppercase ASCII letter, one lowercase ASCII letter and one digit;
        /// symbols count toward none of them. For example, "Abcdefg1" passes, while "abcdefg1"
        /// fails because it has no uppercase letter.
        /// </summary>
        private bool PasswordValidationCheck_MixCharType(string password)
        {
            var hasUpper = false;
            var hasLower = false;
            var hasDigit = false;

            for (var i = 0; i < password.Length; i++)
            {
                var c = password[i];

                if ('A' <= c && c <= 'Z') { hasUpper = true; continue; }
                if ('a' <= c && c <= 'z') { hasLower = true; continue; }
                if ('0' <= c && c <= '9') { hasDigit = true; continue; }
            }

            return hasUpper && hasLower && hasDigit;
        }
    }
}
