/*
 * Runs the base credential check on a timer. The polling manager calls Exec every KInterval, and
 * each Exec starts a KType_Polling run on a worker task and blocks until every selected device has
 * finished. The _doPolling flag marks a run in progress: Exec sets it before the run, and
 * ProcFinishCgiPassword clears it when the finish count reaches zero. Wait spins on that flag so
 * that starting, stopping or beginning another run never overlaps a run still in progress.
 */
using System.Threading.Tasks;
using System.Threading;
using Reactive.Bindings;
using Norvilia.Services;

namespace Norvilia.Models
{
    public class SearchCgiPasswordPollingModel : SearchCgiPasswordAllComModel
    {
        /// <summary>
        /// Period handed to the polling manager between Exec calls.
        /// </summary>
        private const int KInterval = 1000;
        private readonly AsPollingManager _pollingManager;
        /// <summary>
        /// True from the start of a polling run until its last device finishes; read and written
        /// under _lockDoPolling.
        /// </summary>
        private bool _doPolling;
        private readonly object _lockDoPolling = new object();

        public SearchCgiPasswordPollingModel(SearchListSecondModel searchListSecondModel, CommonPasswordModel commonCryptokeyModel) : base(searchListSecondModel, commonCryptokeyModel)
        {
            _pollingManager = new AsPollingManager(KInterval,
                (arg) =>
                {
                    Exec();
                },
                null);
        }

        /// <summary>
        /// The flag is cleared only for polling-type runs, so a KType_NextClick run never touches
        /// _doPolling.
        /// </summary>
        protected override void ProcFinishCgiPassword()
        {
            var typeFinishCgiDevice = TypeSuccessCgiPassword.Value; // 直前の状態を取得するため事前に保持
            lock (_lockFinishCgiPassword)
            {
                if (_finishCount > 0)
                {
                    _finishCount--;
                }

                if (_finishCount == 0)
                {
                    IsFinishCgiPassword.Value = true;

                    // ポーリング対応
                    if (typeFinishCgiDevice == TypeCgiPasswordAll.KType_Polling)
                    {
                        ResetDoPolling();
                    }
                }
            }
        }

        public void StartPolling()
        {
            // Blocks until any run in progress has finished, so a restart cannot overlap it.
            Wait();
            _pollingManager.Start();
        }

        public void FinishPolling()
        {
            // The timer is stopped first so no new Exec begins, then the call waits for the
            // current run to end.
            _pollingManager.Finish();
            Wait();
        }

        private void Exec()
        {
            // キャンセルされているケースあり
            var searchListSecondData = _searchListSecondModel.SearchListSecondData();
            bool isAnySelected = false;
            foreach (var second in searchListSecondData)
            {
                if (second.IsSelected.Value)
                {
                    isAnySelected = true;
                    break;
                }
            }
            if (!isAnySelected)
            {
                return;
            }

            Wait();

            // 終了時にブレるので、先にポーリング中状態にする
            lock (_lockDoPolling)
            {
                // Setting the flag before ExecMain matters because ExecMain blocks until the run
                // ends; set afterwards, it would overwrite the clear done by ProcFinishCgiPassword
                // and leave Wait spinning.
                _doPolling = true;
            }

            ExecMain();
        }

        private void ExecMain()
        {
            // Blocks the polling callback until ExecTask returns, so two polling runs never
            // overlap.
            Task.Run(() =>
            {
                ExecTask();
            }).Wait();
        }

        private void ExecTask()
        {
            UpdateState(TypeCgiPasswordAll.KType_Polling);

            // Checks the finish count every 100 ms and exits once every selected device has ended.
            while (true)
            {
                int searchCount;
                lock (_lockFinishCgiPassword)
                {
                    searchCount = _finishCount;
                }
                if (searchCount == 0)
                {
                    break;
                }

                Thread.Sleep(100);
            }
        }

        private void ResetDoPolling()
        {
            lock (_lockDoPolling)
            {
                _doPolling = false;
            }
        }

        // シーケンスポーリング回避(一時的にポーリングを止める必要性あり)
        private void Wait()
        {
            // ポーリングOFFを確認するまで待つ
            while (true)
            {
                bool doPolling;
                lock (_lockDoPolling)
                {
                    doPolling = _doPolling;
                }

                if (doPolling == false)
                {
                    break;
                }

                // Checks again every 100 ms; the calling thread stays blocked until a running poll
                // clears the flag.
                Thread.Sleep(100);
            }
        }
    }
}
