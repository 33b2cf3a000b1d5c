/*
 * Reads and writes the mic name, description and three path settings of several devices over CGI.
 * GetList matches each third-list row to a second-list row by IP address, takes credentials from
 * that row or from the shared model, and fills the third-list row from the device's
 * mic-information group. SetList does the same matching for rows that are selected and still
 * successful, then sends five separate writes per device. It counts replies down under a lock, so
 * IsFinishCgiThirdList turns true once every write has answered. Replies arrive through callbacks,
 * so both methods return before the devices answer.
 */
using System.Collections.Generic;
using System.Net;
using System.Reactive.Disposables;
using Norvilia.Services;
using Reactive.Bindings.Extensions;

namespace Norvilia.Models
{
    public class SearchCgiThirdListModel
    : System.IDisposable
    {
        readonly SearchListSecondModel _searchListSecondModel;
        readonly SearchListThirdModel _searchListThirdModel;
        readonly CommonPasswordModel _commonCryptokeyModel;
        readonly CompositeDisposable _disposables = new CompositeDisposable();

        /// <summary>
        /// One manager per matched device, indexed in list order among the rows that matched. Each
        /// method rebuilds its array, so every call creates fresh managers.
        /// </summary>
        AsCgiManagerInq[] _cgiInq;
        AsCgiManagerSet[] _cgiSet;

        /// <summary>
        /// Number of SetList replies still awaited; it is read and written only under
        /// _lockFinishCgiThirdList.
        /// </summary>
        int _finishCount;
        const int KTimeout = 1000;
        /// <summary>
        /// Number of writes TrySet sends per device. SetList multiplies it by the number of
        /// qualifying rows, so it must equal the number of TrySet calls.
        /// </summary>
        protected const int KNumSetType = 5;
        private readonly string KMessage_IpAddressIsnotAccessible = "IP address is not accessible.";
        private readonly string KMessage_ErrorResponse = "Error response";

        /// <summary>
        /// Lists the five written fields in TrySet's order; KNum_SetType equals 5, the same as
        /// KNumSetType.
        /// </summary>
        protected enum SetType : int
        {
            KSet_Name = 0,
            KSet_Description,
            KSet_PathOne,
            KSet_PathTwo,
            KSet_PathThree,
            KNum_SetType,
        }

        /// <summary>
        /// Held whenever the counter changes, so the decrement and the finish-flag update happen
        /// together.
        /// </summary>
        private readonly object _lockFinishCgiThirdList = new object();

        public SearchCgiThirdListModel(SearchListSecondModel searchListSecondModel, SearchListThirdModel searchListThirdModel, CommonPasswordModel commonCryptokeyModel)
        {
            _searchListSecondModel = searchListSecondModel;
            _searchListThirdModel = searchListThirdModel;
            _commonCryptokeyModel = commonCryptokeyModel;

            IsFinishCgiThirdList = new Reactive.Bindings.ReactiveProperty<bool>(false, Reactive.Bindings.ReactivePropertyMode.DistinctUntilChanged | Reactive.Bindings.ReactivePropertyMode.RaiseLatestValueOnSubscribe).AddTo(_disposables);
            IsFinishCgiThirdList.Value = false;
        }

        void System.IDisposable.Dispose()
        {
            _disposables.Dispose();
        }

        /// <summary>
        /// True when no SetList write is pending; GetList never changes it.
        /// </summary>
        public Reactive.Bindings.ReactiveProperty<bool> IsFinishCgiThirdList { get; set; }

        public void GetList()
        {
            var secondList = _searchListSecondModel.SearchListSecondData();
            var thirdList = _searchListThirdModel.SearchListThirdData();

            // Sized to the whole third list, but only rows with a matching second-list row use a
            // slot, so indexes stay below thirdList.Count.
            _cgiInq = new AsCgiManagerInq[thirdList.Count];
            for (var cgiIdx = 0; cgiIdx < thirdList.Count; cgiIdx++)
            {
                _cgiInq[cgiIdx] = null;
            }

            var cgiIdx_Inq = 0;
            foreach (var thirdInfo in thirdList)
            {
                var ipAddress = thirdInfo.IpAddress.Value;

                // Rows with no second-list row at the same IP address are skipped and get no
                // request.
                if (GetSecondInfo(secondList, ipAddress, out var secondInfo))
                {
                    var username = secondInfo.Username.IsSelected.Value ?
                    _commonCryptokeyModel.Username() :
                    secondInfo.Username.Raw.Value;

                    var password = secondInfo.Password.IsSelected.Value ?
                    _commonCryptokeyModel.Cryptokey() :
                    secondInfo.Password.Raw.Value;

                    GetListMain(cgiIdx_Inq, ipAddress, username, password, thirdInfo);
                    cgiIdx_Inq++;
                }
            }
        }

        /// <summary>
        /// The counter is fully loaded before any request starts, so an early callback cannot drive
        /// it to zero while devices are still being queued. With 3 selected successful rows that
        /// have a matching second-list row the target is 15 callbacks.
        /// </summary>
        public void SetList()
        {
            var secondList = _searchListSecondModel.SearchListSecondData();
            var thirdList = _searchListThirdModel.SearchListThirdData();

            lock (_lockFinishCgiThirdList)
            {
                // Reset before counting so that state left from a previous run cannot end this one
                // early.
                _finishCount = 0;
                IsFinishCgiThirdList.Value = false;
            }
            foreach (var thirdInfo in thirdList)
            {
                if (thirdInfo.IsSelected.Value && thirdInfo.IsSuccess.Value &&
                    GetSecondInfo(secondList, thirdInfo.IpAddress.Value, out _))
                {
                    lock (_lockFinishCgiThirdList)
                    {
                        _finishCount += KNumSetType;
                    }
                }
            }
            lock (_lockFinishCgiThirdList)
            {
                // With no qualifying rows, no reply will ever decrement the counter, so the flag
                // is set here.
                if (_finishCount == 0)
                {
                    IsFinishCgiThirdList.Value = true;
                }
            }

            // This second pass applies the same three conditions to size the array; with 3
            // qualifying rows it holds 3 managers.
            var cgiIdx_Set = 0;
            foreach (var thirdInfo in thirdList)
            {
                if (thirdInfo.IsSelected.Value && thirdInfo.IsSuccess.Value)
                {
                    var ipAddress = thirdInfo.IpAddress.Value;

                    if (GetSecondInfo(secondList, ipAddress, out var secondInfo))
                    {
                        cgiIdx_Set++;
                    }
                }
            }

            _cgiSet = new AsCgiManagerSet[cgiIdx_Set];
            for (var cgiIdx = 0; cgiIdx < cgiIdx_Set; cgiIdx++)
            {
                _cgiSet[cgiIdx] = null;
            }

            // The third pass uses the same conditions again, so cgiIdx_SetExecute runs from 0 to
            // n-1 within the array sized above.
            var cgiIdx_SetExecute = 0;
            foreach (var thirdInfo in thirdList)
            {
                if (thirdInfo.IsSelected.Value && thirdInfo.IsSuccess.Value)
                {
                    var ipAddress = thirdInfo.IpAddress.Value;

                    if (GetSecondInfo(secondList, ipAddress, out var secondInfo))
                    {
                        var username = secondInfo.Username.IsSelected.Value ?
                        _commonCryptokeyModel.Username() :
                        secondInfo.Username.Raw.Value;

                        var password = secondInfo.Password.IsSelected.Value ?
                        _commonCryptokeyModel.Cryptokey() :
                        secondInfo.Password.Raw.Value;

                        SetListMain(cgiIdx_SetExecute, ipAddress, username, password, thirdInfo);

                        cgiIdx_SetExecute++;
                    }
                }
            }
        }

        /// <summary>
        /// Linear search that returns the first second-list row whose IP text matches exactly;
        /// secondInfo is null when the result is false.
        /// </summary>
        private bool GetSecondInfo(Reactive.Bindings.ReactiveCollection<SearchListSecondInfo> secondList, string ipAddress, out SearchListSecondInfo secondInfo)
        {
            secondInfo = null;

            foreach (var info in secondList)
            {
                if (info.IpAddress.Value == ipAddress)
                {
                    secondInfo = info;
                    return true;
                }
            }

            return false;
        }

        private void GetListMain(int cgiIdx, string ipAddress, string user, string pass, SearchListThirdInfo thirdInfo)
        {
            InitInq(cgiIdx, ipAddress, user, pass);

            TryInq(cgiIdx, thirdInfo);
        }

        private void InitInq(int cgiIdx, string ipAddress, string user, string pass)
        {
            var timeout = KTimeout;

            if (_cgiInq[cgiIdx] == null)
            {
                _cgiInq[cgiIdx] = new AsCgiManagerInq(ipAddress, timeout, user, pass);
            }
        }

        private void TryInq(int cgiIdx, SearchListThirdInfo thirdInfo)
        {
            var reqGroup = "mic-information";

            _cgiInq[cgiIdx].Inq(reqGroup, (HttpStatusCode statusCode, Dictionary<string, string> dic) =>
            {
                ResponceForInq(statusCode, dic, thirdInfo);
            });
        }

        /// <summary>
        /// Keys missing from the reply leave the matching field unchanged.
        /// </summary>
        private void SetThirdList(Dictionary<string, string> dic, SearchListThirdInfo thirdInfo)
        {
            if (dic.ContainsKey("MicName")) { thirdInfo.Name.Value = dic["MicName"]; }
            if (dic.ContainsKey("MicDescription")) { thirdInfo.Description.Value = dic["MicDescription"]; }
            if (dic.ContainsKey("MicPath1")) { thirdInfo.PathOne.Value = dic["MicPath1"]; }
            if (dic.ContainsKey("MicPath2")) { thirdInfo.PathTwo.Value = dic["MicPath2"]; }
            if (dic.ContainsKey("MicPath3")) { thirdInfo.PathThree.Value = dic["MicPath3"]; }
        }

        /// <summary>
        /// A failure only writes the status. GetList has no finish counter, so callers get no
        /// completion signal from here.
        /// </summary>
        private void ResponceForInq(HttpStatusCode statusCode, Dictionary<string, string> dic, SearchListThirdInfo thirdInfo)
        {
            if (statusCode == HttpStatusCode.OK)
            {
                SetThirdList(dic, thirdInfo);
            }
            else
            if (statusCode == HttpStatusCode.RequestTimeout)
            {
                thirdInfo.Status.Value = KMessage_IpAddressIsnotAccessible;
            }
            else
            {
                thirdInfo.Status.Value = KMessage_ErrorResponse;
            }
        }

        private void SetListMain(int cgiIdx, string ipAddress, string user, string pass, SearchListThirdInfo thirdInfo)
        {
            InitSet(cgiIdx, ipAddress, user, pass);

            TrySet(cgiIdx, thirdInfo);
        }

        private void InitSet(int cgiIdx, string ipAddress, string user, string pass)
        {
            var timeout = KTimeout;

            if (_cgiSet[cgiIdx] == null)
            {
                _cgiSet[cgiIdx] = new AsCgiManagerSet(ipAddress, timeout, user, pass);
            }
        }

        /// <summary>
        /// Sends five independent writes without waiting; each reply decrements the shared counter
        /// once, in whatever order they arrive.
        /// </summary>
        private void TrySet(int cgiIdx, SearchListThirdInfo thirdInfo)
        {
            TrySetName(cgiIdx, thirdInfo);
            TrySetDescription(cgiIdx, thirdInfo);
            TrySetPathOne(cgiIdx, thirdInfo);
            TrySetPathTwo(cgiIdx, thirdInfo);
            TrySetPathThree(cgiIdx, thirdInfo);
        }

        private void TrySetName(int cgiIdx, SearchListThirdInfo thirdInfo)
        {
            var setValue = thirdInfo.Name.Value;
            var reqCmd = "MicName";

            _cgiSet[cgiIdx].Set(reqCmd, setValue, (HttpStatusCode statusCode) =>
            {
                ResponceForSet(statusCode, thirdInfo);
            });
        }

        private void TrySetDescription(int cgiIdx, SearchListThirdInfo thirdInfo)
        {
            var setValue = thirdInfo.Description.Value;
            var reqCmd = "MicDescription";

            _cgiSet[cgiIdx].Set(reqCmd, setValue, (HttpStatusCode statusCode) =>
            {
                ResponceForSet(statusCode, thirdInfo);
            });
        }

        private void TrySetPathOne(int cgiIdx, SearchListThirdInfo thirdInfo)
        {
            var setValue = thirdInfo.PathOne.Value;
            var reqCmd = "MicPath1";

            _cgiSet[cgiIdx].Set(reqCmd, setValue, (HttpStatusCode statusCode) =>
            {
                ResponceForSet(statusCode, thirdInfo);
            });
        }

        private void TrySetPathTwo(int cgiIdx, SearchListThirdInfo thirdInfo)
        {
            var setValue = thirdInfo.PathTwo.Value;
            var reqCmd = "MicPath2";

            _cgiSet[cgiIdx].Set(reqCmd, setValue, (HttpStatusCode statusCode) =>
            {
                ResponceForSet(statusCode, thirdInfo);
            });
        }

        private void TrySetPathThree(int cgiIdx, SearchListThirdInfo thirdInfo)
        {
            var setValue = thirdInfo.PathThree.Value;
            var reqCmd = "MicPath3";

            _cgiSet[cgiIdx].Set(reqCmd, setValue, (HttpStatusCode statusCode) =>
            {
                ResponceForSet(statusCode, thirdInfo);
            });
        }

        /// <summary>
        /// Only the first failed write for a device sets its status and clears IsSuccess; later
        /// failures see IsSuccess already false and leave that status alone. Every reply, good or
        /// bad, counts down.
        /// </summary>
        private void ResponceForSet(HttpStatusCode statusCode, SearchListThirdInfo thirdInfo)
        {
            if (thirdInfo.IsSuccess.Value &&
                statusCode != HttpStatusCode.OK)
            {
                if (statusCode == HttpStatusCode.RequestTimeout)
                {
                    thirdInfo.Status.Value = KMessage_IpAddressIsnotAccessible;
                }
                else
                {
                    thirdInfo.Status.Value = KMessage_ErrorResponse;
                }

                thirdInfo.IsSuccess.Value = false;
            }

            ProcFinishCgiThirdList();
        }

        /// <summary>
        /// Clamped at zero so extra replies cannot push the count negative. For example, two
        /// devices start the count at 10, and the tenth reply sets the flag to true.
        /// </summary>
        private void ProcFinishCgiThirdList()
        {
            lock (_lockFinishCgiThirdList)
            {
                if (_finishCount > 0) { _finishCount--; }

                if (_finishCount == 0)
                {
                    IsFinishCgiThirdList.Value = true;
                }
            }
        }
    }
}
