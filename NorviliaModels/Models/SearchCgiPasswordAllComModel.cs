/*
 * Checks the credentials of every selected device in the search list by walking each one through a
 * chain of CGI requests, and records a status message on each device. UpdateState resets the
 * per-device flags and counts the selected devices into a finish counter and a success counter. It
 * then gives each selected device one inquiry-manager slot and one set-manager slot, validates the
 * username and password, and starts that device's chain. Each response callback either issues the
 * next request or ends the device with a status. Ending a device calls the derived
 * ProcFinishCgiPassword, and reaching OK also decrements the success counter, so
 * IsSuccessCgiPassword turns true only when every selected device passed. Each counter has its own
 * lock because the derived polling class reads the finish counter while response callbacks change
 * it.
 */
using System;
using System.Net;
using System.Text.RegularExpressions;
using System.Reactive.Disposables;
using System.Collections.Generic;
using System.Reactive.Linq;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using Norvilia.Services;

namespace Norvilia.Models
{
    /// <summary>
    /// The base class calls the abstract ProcFinishCgiPassword each time a device's chain ends,
    /// guarded by the device's IsFinish flag so it runs once per device per run; the shown derived
    /// class decrements _finishCount there.
    /// </summary>
    public abstract class SearchCgiPasswordAllComModel : IDisposable
    {
        /// <summary>
        /// Protected so the derived class can read the same device list, for example to check
        /// whether any device is selected.
        /// </summary>
        protected readonly SearchListSecondModel _searchListSecondModel;
        /// <summary>
        /// Supplies the shared username and password used for a device whose Username or Password
        /// IsSelected flag is set.
        /// </summary>
        private readonly CommonPasswordModel _commonCryptokeyModel;

        /// <summary>
        /// Handed as the timeout to every inquiry and set manager created in InitInq and InitSet.
        /// </summary>
        private const int KTimeout = 1000;
        /// <summary>
        /// Fallback username that both managers switch to after the device's own credentials get
        /// 401 Unauthorized.
        /// </summary>
        private const string KUserInitialUsername = "admin";
        private const string KUserInitialCryptokey = "Admin_1234";

        //---------------------------------- Dispose
        private readonly CompositeDisposable _disposables = new CompositeDisposable();
        /// <summary>
        /// Disposes the four reactive properties registered with AddTo in the constructor; being an
        /// explicit interface implementation, it is reachable only through an IDisposable
        /// reference.
        /// </summary>
        void IDisposable.Dispose()
        {
            _disposables.Dispose();
        }
        //---------------------------------- Message
        private readonly string KMessage_IpAddressIsnotAccessible = "IP address is not accessible.";
        /// <summary>
        /// Used when the retry with the fallback credentials also returns Unauthorized.
        /// </summary>
        private readonly string KMessage_CryptokeyIsIncorrect = "Username and Password do not match.";
        /// <summary>
        /// Used when the application inquiry reports that the device is still in initial setup.
        /// </summary>
        private readonly string KMessage_Uninitialized = "Uninitialized";
        private readonly string KMessage_ErrorResponse = "Error response";
        /// <summary>
        /// Used when an OK response lacks the key the next step needs (Serial, MicDescription or
        /// CurrentApp).
        /// </summary>
        private readonly string KMessage_BadResponse = "Bad response";
        private readonly string KMessage_OK = "OK";
        private readonly string KMessage_ValidationFail = "Invalid entry";

        /// <summary>
        /// Guards _successCount, which ProcSuccessCgiPassword changes from response callbacks.
        /// </summary>
        private readonly object _lockSuccessCgiPassword = new object();
        /// <summary>
        /// Guards _finishCount; protected so the derived class locks the same object when it
        /// decrements or polls that count.
        /// </summary>
        protected readonly object _lockFinishCgiPassword = new object();

        /// <summary>
        /// One slot per selected device, in selection order; a slot stays null for a device that
        /// failed validation.
        /// </summary>
        private AsCgiManagerInq[] _cgiInq;
        private AsCgiManagerSet[] _cgiSet;
        /// <summary>
        /// Starts at the number of selected devices and counts down on each OK; reaching zero
        /// raises IsSuccessCgiPassword.
        /// </summary>
        private int _successCount;
        /// <summary>
        /// Starts at the number of selected devices and counts down as devices end; zero means the
        /// whole run is done.
        /// </summary>
        protected int _finishCount;

        /// <summary>
        /// Records which caller started a run: UpdateState uses it to pick the username source, and
        /// the polling subclass checks for KType_Polling before releasing its wait flag.
        /// </summary>
        public enum TypeCgiPasswordAll
        {
            KType_Unknown,
            KType_Polling,
            KType_NextClick
        }

        public SearchCgiPasswordAllComModel(SearchListSecondModel searchListSecondModel, CommonPasswordModel commonCryptokeyModel)
        {
            _searchListSecondModel = searchListSecondModel;
            _commonCryptokeyModel = commonCryptokeyModel;

            IsSuccessCgiPassword = new ReactiveProperty<bool>(false).AddTo(_disposables);
            IsSuccessCgiPassword.Value = false;
            IsFinishCgiPassword = new ReactiveProperty<bool>(false).AddTo(_disposables);
            IsFinishCgiPassword.Value = false;
            TypeSuccessCgiPassword = new ReactiveProperty<TypeCgiPasswordAll>(TypeCgiPasswordAll.KType_Unknown).AddTo(_disposables);
            TypeSuccessCgiPassword.Value = TypeCgiPasswordAll.KType_Unknown;
            TypeFinishCgiPassword = new ReactiveProperty<TypeCgiPasswordAll>(TypeCgiPasswordAll.KType_Unknown).AddTo(_disposables);
            TypeFinishCgiPassword.Value = TypeCgiPasswordAll.KType_Unknown;
        }

        /// <summary>
        /// Set to true by ProcSuccessCgiPassword once every selected device has reached OK.
        /// </summary>
        public ReactiveProperty<bool> IsSuccessCgiPassword { get; set; }
        /// <summary>
        /// Set to true by the derived ProcFinishCgiPassword when the finish count reaches zero.
        /// </summary>
        public ReactiveProperty<bool> IsFinishCgiPassword { get; set; }
        public ReactiveProperty<TypeCgiPasswordAll> TypeSuccessCgiPassword { get; private set; }
        public ReactiveProperty<TypeCgiPasswordAll> TypeFinishCgiPassword { get; private set; }

        /// <summary>
        /// Starts a new check of all selected devices; completion is reported through the counters
        /// and reactive properties, not through a return value.
        /// </summary>
        public void UpdateState(TypeCgiPasswordAll type)
        {
            TypeSuccessCgiPassword.Value = type;
            TypeFinishCgiPassword.Value = type;

            var searchListSecondData = _searchListSecondModel.SearchListSecondData();

            int searchCount;
            lock (_lockFinishCgiPassword)
            {
                // Reset before counting so the count equals the selected devices alone; with 3 of
                // 5 devices selected it ends at 3.
                _finishCount = 0;
            }
            foreach (var second in searchListSecondData)
            {
                // Clearing both flags lets the IsFinish and IsSuccess guards admit exactly one
                // counter decrement per device in this run.
                second.IsFinish.Value = false;
                second.IsSuccess.Value = false;
                if (second.IsSelected.Value)
                {
                    lock (_lockFinishCgiPassword)
                    {
                        _finishCount++;
                    }
                }
            }
            lock (_lockFinishCgiPassword)
            {
                searchCount = _finishCount;
            }

            lock (_lockSuccessCgiPassword)
            {
                // The success counter starts at the same value as the finish counter, so every
                // selected device must reach OK for it to hit zero.
                _successCount = searchCount;
            }

            // New arrays each run, so managers from an earlier run are never reused; the null
            // checks in InitInq and InitSet only matter within one run.
            _cgiInq = new AsCgiManagerInq[searchCount];
            for (var i = 0; i < searchCount; i++)
            {
                _cgiInq[i] = null;
            }
            _cgiSet = new AsCgiManagerSet[searchCount];
            for (var i = 0; i < searchCount; i++)
            {
                _cgiSet[i] = null;
            }

            // Counts selected devices only; with devices 0, 2 and 4 selected, they use slots 0, 1
            // and 2.
            int cgiIdx = 0;
            foreach (var second in searchListSecondData)
            {
                if (second.IsSelected.Value)
                {
                    var ipAddress = second.IpAddress.Value;

                    string username;
                    // The shared username, when chosen, overrides whatever the device row holds.
                    if (second.Username.IsSelected.Value)
                    {
                        username = _commonCryptokeyModel.Username();
                    }
                    else
                    {
                        // Polling reads the Username value, a click the Raw value: one property
                        // (SearchListSecondInfoUsername.Raw). A device that fails validation is
                        // finished at once and never reaches a manager.
                        if (type == TypeCgiPasswordAll.KType_Polling)
                        {
                            username = second.Username.Username.Value;
                        }
                        else
                        {
                            username = second.Username.Raw.Value;
                        }
                    }

                    string cryptokey;
                    if (second.Password.IsSelected.Value)
                    {
                        cryptokey = _commonCryptokeyModel.Cryptokey();
                    }
                    else
                    {
                        cryptokey = second.Password.Raw.Value;
                    }

                    if (ValidationCheck(second, username, cryptokey))
                    {
                        UpdateStateMain(cgiIdx, ipAddress, username, cryptokey, second);
                    }

                    // Incremented even when validation fails, so that device's slot stays null and
                    // each later device keeps its own index.
                    cgiIdx++;
                }
            }
        }

        /// <summary>
        /// Both managers start with the same credentials, then the chain begins with the system
        /// inquiry.
        /// </summary>
        private void UpdateStateMain(int cgiIdx, string ipAddress, string user, string pass, SearchListSecondInfo secondInfo)
        {
            InitInq(cgiIdx, ipAddress, user, pass);

            InitSet(cgiIdx, ipAddress, user, pass);

            TryInq_System(cgiIdx, secondInfo);
        }

        private void InitInq(int cgiIdx, string ipAddress, string user, string pass)
        {
            var timeout = KTimeout;

            // Creates the manager only on the first call for a slot in this run.
            if (_cgiInq[cgiIdx] == null)
            {
                _cgiInq[cgiIdx] = new AsCgiManagerInq(ipAddress, timeout, user, pass, false);
            }
        }

        protected void InitSet(int cgiIdx, string ipAddress, string user, string pass)
        {
            var timeout = KTimeout;

            if (_cgiSet[cgiIdx] == null)
            {
                _cgiSet[cgiIdx] = new AsCgiManagerSet(ipAddress, timeout, user, pass, false);
            }
        }

        private void TryInq_System(int cgiIdx, SearchListSecondInfo secondInfo)
        {
            string cgiName = "system";
            // The callback receives the HTTP status and the response parsed into key/value pairs.
            _cgiInq[cgiIdx].Inq(cgiName, new Action<HttpStatusCode, Dictionary<string, string>>((statusCode, dic) =>
            {
                ResponceForInqSystem(statusCode, dic, cgiIdx, secondInfo);
            }));
        }

        /// <summary>
        /// Reached only on HTTP OK for the system inquiry: a Serial value is stored on the device
        /// and the chain moves on to mic-information, otherwise the device ends as a bad response.
        /// </summary>
        private void SetForInqSystem(Dictionary<string, string> dic, int cgiIdx, SearchListSecondInfo secondInfo)
        {
            string serialNumber = null;
            if (dic.ContainsKey("Serial"))
            {
                serialNumber = dic["Serial"];
            }
            if (serialNumber != null)
            {
                secondInfo.SerialNumber.Value = serialNumber;

                TryInq_MicInformation(cgiIdx, secondInfo);
                return;
            }

            // BadResponse対応
            secondInfo.Status.Value = KMessage_BadResponse;
            secondInfo.StatusIsOK.Value = false;
            // Checking IsFinish before the call and setting it afterwards keeps the finish counter
            // from being decremented twice for one device.
            if (!secondInfo.IsFinish.Value)
            {
                ProcFinishCgiPassword();
            }
            secondInfo.IsFinish.Value = true;
        }

        private void TryInq_MicInformation(int cgiIdx, SearchListSecondInfo secondInfo)
        {
            string cgiName = "mic-information";
            _cgiInq[cgiIdx].Inq(cgiName, new Action<HttpStatusCode, Dictionary<string, string>>((statusCode, dic) =>
            {
                ResponceForInqMicInformation(statusCode, dic, cgiIdx, secondInfo);
            }));
        }

        /// <summary>
        /// Reads MicDescription so TryByUserPassword can write the same value back.
        /// </summary>
        private void SetForInqMicInformation(Dictionary<string, string> dic, int cgiIdx, SearchListSecondInfo secondInfo)
        {
            string description = null;
            if (dic.ContainsKey("MicDescription"))
            {
                description = dic["MicDescription"];
            }
            if (description != null)
            {
                TryByUserPassword(cgiIdx, secondInfo, description);
                return;
            }

            // BadResponse対応
            secondInfo.Status.Value = KMessage_BadResponse;
            secondInfo.StatusIsOK.Value = false;
            if (!secondInfo.IsFinish.Value)
            {
                ProcFinishCgiPassword();
            }
            secondInfo.IsFinish.Value = true;
        }

        /// <summary>
        /// Writing back the value just read leaves the setting as it was, so this Set only probes
        /// whether the device accepts the credentials.
        /// </summary>
        private void TryByUserPassword(int cgiIdx, SearchListSecondInfo secondInfo, string description)
        {
            // 認証に失敗しても初期パスワードでGETを試みるためにダミーでDescriptionを取得
            string cgiName = "MicDescription";
            _cgiSet[cgiIdx].Set(cgiName, description, new Action<HttpStatusCode>((statusCode) =>
            {
                ResponceForUserPassword(statusCode, cgiIdx, secondInfo, description);
            }));
        }

        /// <summary>
        /// Both managers are switched so that the later application inquiry also uses the fallback
        /// credentials.
        /// </summary>
        private void SetInitialPassword(int cgiIdx)
        {
            var username = KUserInitialUsername;
            var cryptokey = KUserInitialCryptokey;

            _cgiInq[cgiIdx].SetUserPath(username, cryptokey);
            _cgiSet[cgiIdx].SetUserPath(username, cryptokey);
        }

        /// <summary>
        /// Repeats the same unchanged write with the fallback credentials; an Unauthorized answer
        /// here ends the device.
        /// </summary>
        private void TryByInitialPassword(int cgiIdx, SearchListSecondInfo secondInfo, string description)
        {
            // 認証に失敗しても初期パスワードでGETを試みるためにダミーでDescriptionを取得
            string cgiName = "MicDescription";
            _cgiSet[cgiIdx].Set(cgiName, description, new Action<HttpStatusCode>((statusCode) =>
            {
                ResponceForInitialPassword(statusCode, cgiIdx, secondInfo);
            }));
        }

        /// <summary>
        /// The answer decides between the Uninitialized and OK outcomes in ConfirmInitialized.
        /// </summary>
        private void TryInq_Application(int cgiIdx, SearchListSecondInfo secondInfo)
        {
            string cgiName = "application";
            _cgiInq[cgiIdx].Inq(cgiName, new Action<HttpStatusCode, Dictionary<string, string>>((statusCode, dic) =>
            {
                ResponceForInqApplication(statusCode, dic, secondInfo);
            }));
        }

        /// <summary>
        /// Final step of a device's chain: every path through it ends the device, and only the
        /// non-setup path also counts a success.
        /// </summary>
        private void ConfirmInitialized(Dictionary<string, string> dic, SearchListSecondInfo secondInfo)
        {
            if (!dic.ContainsKey("CurrentApp"))
            {
                secondInfo.Status.Value = KMessage_BadResponse;
                secondInfo.StatusIsOK.Value = false;
                if (!secondInfo.IsFinish.Value)
                {
                    ProcFinishCgiPassword();
                }
                secondInfo.IsFinish.Value = true;

                return;
            }
            // Takes the second comma-separated field; for a value "a,initialsetup" it yields
            // "initialsetup".
            string currentApp = dic["CurrentApp"].Split(',')[1];

            if (currentApp == "initialsetup")
            {
                // An uninitialized device still finishes but is not counted as a success, so
                // IsSuccessCgiPassword stays false for this run.
                secondInfo.Status.Value = KMessage_Uninitialized;
                secondInfo.StatusIsOK.Value = false;
            }
            else
            {
                secondInfo.Status.Value = KMessage_OK;
                secondInfo.StatusIsOK.Value = true;
                if (!secondInfo.IsSuccess.Value)
                {
                    ProcSuccessCgiPassword();
                }
                secondInfo.IsSuccess.Value = true;
            }

            if (!secondInfo.IsFinish.Value)
            {
                ProcFinishCgiPassword();
            }
            secondInfo.IsFinish.Value = true;
        }

        protected abstract void ProcFinishCgiPassword();

        /// <summary>
        /// RequestTimeout is shown as an inaccessible address, and any other non-OK status as an
        /// error response; either ends the device.
        /// </summary>
        private void ResponceForInqSystem(HttpStatusCode statusCode, Dictionary<string, string> dic, int cgiIdx, SearchListSecondInfo secondInfo)
        {
            if (statusCode == HttpStatusCode.OK)
            {
                SetForInqSystem(dic, cgiIdx, secondInfo);
            }
            else
            {
                if (statusCode == HttpStatusCode.RequestTimeout)
                {
                    secondInfo.Status.Value = KMessage_IpAddressIsnotAccessible;
                }
                else
                {
                    secondInfo.Status.Value = KMessage_ErrorResponse;
                }
                secondInfo.StatusIsOK.Value = false;
                if (!secondInfo.IsFinish.Value)
                {
                    ProcFinishCgiPassword();
                }
                secondInfo.IsFinish.Value = true;
            }
        }

        private void ResponceForInqMicInformation(HttpStatusCode statusCode, Dictionary<string, string> dic, int cgiIdx, SearchListSecondInfo secondInfo)
        {
            if (statusCode == HttpStatusCode.OK)
            {
                SetForInqMicInformation(dic, cgiIdx, secondInfo);
            }
            else
            {
                if (statusCode == HttpStatusCode.RequestTimeout)
                {
                    secondInfo.Status.Value = KMessage_IpAddressIsnotAccessible;
                }
                else
                {
                    secondInfo.Status.Value = KMessage_ErrorResponse;
                }
                secondInfo.StatusIsOK.Value = false;
                if (!secondInfo.IsFinish.Value)
                {
                    ProcFinishCgiPassword();
                }
                secondInfo.IsFinish.Value = true;
            }
        }

        /// <summary>
        /// OK moves on to the application inquiry, Unauthorized retries with the fallback
        /// credentials, and any other status ends the device.
        /// </summary>
        private void ResponceForUserPassword(HttpStatusCode statusCode, int cgiIdx, SearchListSecondInfo secondInfo, string description)
        {
            if (statusCode == HttpStatusCode.OK)
            {
                TryInq_Application(cgiIdx, secondInfo);
            }
            else if (statusCode == HttpStatusCode.Unauthorized)
            {
                // The fallback credentials must be set on both managers before the retry so the
                // retried Set uses them.
                SetInitialPassword(cgiIdx);
                TryByInitialPassword(cgiIdx, secondInfo, description);
            }
            else
            {
                if (statusCode == HttpStatusCode.RequestTimeout)
                {
                    secondInfo.Status.Value = KMessage_IpAddressIsnotAccessible;
                }
                else
                {
                    secondInfo.Status.Value = KMessage_ErrorResponse;
                }
                secondInfo.StatusIsOK.Value = false;
                if (!secondInfo.IsFinish.Value)
                {
                    ProcFinishCgiPassword();
                }
                secondInfo.IsFinish.Value = true;
            }
        }

        /// <summary>
        /// After the fallback retry, Unauthorized is reported as a credential mismatch, since both
        /// the device's own credentials and the fallback pair were refused.
        /// </summary>
        private void ResponceForInitialPassword(HttpStatusCode statusCode, int cgiIdx, SearchListSecondInfo secondInfo)
        {
            if (statusCode == HttpStatusCode.OK)
            {
                TryInq_Application(cgiIdx, secondInfo);
                return;
            }
            else if (statusCode == HttpStatusCode.Unauthorized)
            {
                secondInfo.Status.Value = KMessage_CryptokeyIsIncorrect;
            }
            else if (statusCode == HttpStatusCode.RequestTimeout)
            {
                secondInfo.Status.Value = KMessage_IpAddressIsnotAccessible;
            }
            else
            {
                secondInfo.Status.Value = KMessage_ErrorResponse;
            }
            secondInfo.StatusIsOK.Value = false;
            if (!secondInfo.IsFinish.Value)
            {
                ProcFinishCgiPassword();
            }
            secondInfo.IsFinish.Value = true;
        }

        /// <summary>
        /// Only an OK answer goes on to ConfirmInitialized; the others end the device with a
        /// timeout or error status.
        /// </summary>
        private void ResponceForInqApplication(HttpStatusCode statusCode, Dictionary<string, string> dic, SearchListSecondInfo secondInfo)
        {
            if (statusCode == HttpStatusCode.OK)
            {
                ConfirmInitialized(dic, secondInfo);
            }
            else
            {
                if (statusCode == HttpStatusCode.RequestTimeout)
                {
                    secondInfo.Status.Value = KMessage_IpAddressIsnotAccessible;
                }
                else
                {
                    secondInfo.Status.Value = KMessage_ErrorResponse;
                }
                secondInfo.StatusIsOK.Value = false;
                if (!secondInfo.IsFinish.Value)
                {
                    ProcFinishCgiPassword();
                }
                secondInfo.IsFinish.Value = true;
            }
        }

        /// <summary>
        /// Floored at zero and raised on reaching it; with 2 devices selected, the first OK leaves
        /// 1 and the second leaves 0, which sets IsSuccessCgiPassword.
        /// </summary>
        private void ProcSuccessCgiPassword()
        {
            lock (_lockSuccessCgiPassword)
            {
                if (_successCount > 0)
                {
                    _successCount--;
                }

                if (_successCount == 0)
                {
                    IsSuccessCgiPassword.Value = true;
                }
            }
        }

        /// <summary>
        /// Returns true to let the chain start; on false it writes the validation status and ends
        /// the device so the finish count still reaches zero.
        /// </summary>
        private bool ValidationCheck(SearchListSecondInfo secondInfo, string username, string password)
        {
            if (ValidationCheckMain(secondInfo, username, password))
            {
                return true;
            }

            secondInfo.Status.Value = KMessage_ValidationFail;
            secondInfo.StatusIsOK.Value = false;
            if (!secondInfo.IsFinish.Value)
            {
                ProcFinishCgiPassword();
            }
            secondInfo.IsFinish.Value = true;

            return false;
        }

        /// <summary>
        /// The password is checked only when the username passes.
        /// </summary>
        private bool ValidationCheckMain(SearchListSecondInfo secondInfo, string username, string password)
        {
            if (!UsernameValidationCheck(secondInfo, username))
            {
                return false;
            }

            return PasswordValidationCheck(secondInfo, password);
        }

        private bool UsernameValidationCheck(SearchListSecondInfo secondInfo, string username)
        {
            var usernameValidation = UsernameValidationCheckMain(username);

            if (!usernameValidation)
            {
                secondInfo.Status.Value = KMessage_ValidationFail;
            }

            return usernameValidation;
        }

        /// <summary>
        /// Accepts 5 to 16 characters from ASCII letters, digits and the listed symbols, with no
        /// spaces; "user1" passes and "ab" fails. The Regex is built on every call.
        /// </summary>
        private bool UsernameValidationCheckMain(string username)
        {
            var usernamePattern = "^([a-zA-Z0-9!$%'()=\\-~\\^|@`\\[{}\\]_\\/?<>+*.]{5,16})$";
            var ptnUsername = new Regex(usernamePattern);
            return ptnUsername.IsMatch(username);
        }

        private bool PasswordValidationCheck(SearchListSecondInfo secondInfo, string password)
        {
            var passwordValidation = PasswordValidationCheckMain(password);

            if (!passwordValidation)
            {
                secondInfo.Status.Value = KMessage_ValidationFail;
            }

            return passwordValidation;
        }

        /// <summary>
        /// Both the character-set rule and the mixed-type rule must hold.
        /// </summary>
        private bool PasswordValidationCheckMain(string password)
        {
            if (!PasswordValidationCheck_Regex(password))
            {
                return false;
            }

            return PasswordValidationCheck_MixCharType(password);
        }

        private bool PasswordValidationCheck_Regex(string password)
        {
            // Same character set as the username, but 8 to 64 characters long.
            var passwordPattern = "^([a-zA-Z0-9!$%'()=\\-~\\^|@`\\[{}\\]_\\/?<>+*.]{8,64})$";
            var ptnPassword = new Regex(passwordPattern);
            if (!ptnPassword.IsMatch(password))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Requires at least one ASCII uppercase letter, one lowercase letter and one digit;
        /// "abcDEF12" passes, while "abcdefgh" fails for lacking both an uppercase letter and a
        /// digit.
        /// </summary>
        private bool PasswordValidationCheck_MixCharType(string password)
        {
            bool isUpper = false;
            bool isLower = false;
            bool isNumeric = false;
            for (var i = 0; i < password.Length; i++)
            {
                char c = password[i];
                // Plain ASCII range comparisons are enough because the regex check has already
                // restricted the password to ASCII characters.
                if ('A' <= c && c <= 'Z')
                {
                    isUpper = true;
                }
                if ('a' <= c && c <= 'z')
                {
                    isLower = true;
                }
                else if ('0' <= c && c <= '9')
                {
                    isNumeric = true;
                }
            }
            var isValidationOK = false;
            if (isUpper && isLower && isNumeric)
            {
                isValidationOK = true;
            }

            return isValidationOK;
        }
    }
}
