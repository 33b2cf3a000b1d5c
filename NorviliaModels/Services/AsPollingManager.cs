/*
 * Runs a caller-supplied action over and over on thread-pool tasks, sleeping a fixed number of
 * milliseconds between calls, until it is told to stop. Start increments a shared generation
 * counter and hands the new number to a background loop. Finish copies the current counter into a
 * finished mark, and each loop exits once that mark reaches its own number. One lock guards both
 * counters, and a separate lock guards the polling flag, which lets Finish do nothing when polling
 * is not marked active.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Norvilia.Services
{
    public class AsPollingManager
    {
        private readonly object _lockIsDoFinish = new object();
        private readonly object _lockDoPolling = new object();
        private readonly Action<object> _callback;
        private readonly Action _finishCallback;
        private bool _doPolling;
        private object _param;
        private int _interval = 1000;
        /// <summary>
        /// _generation counts Start calls and _finishedGeneration holds its value at the last
        /// Finish. Example: two Starts give loops 1 and 2, then Finish sets the mark to 2 and both
        /// exit; a later Start gets 3 and keeps running.
        /// </summary>
        private int _generation;
        private int _finishedGeneration;


        /// <summary>
        /// コンストラクタ　パラメータをセットします。
        /// </summary>
        /// <param name="interval"> ポーリング間隔</param>
        /// <param name="callback"> 登録したアクション　object型の引数が必要です　</param>
        /// <param name="finishCallback"> ポーリング終了時のアクション</param>
        public AsPollingManager(int interval, Action<object> callback, Action finishCallback = null)
        {
            _interval = interval;
            _callback = callback;
            _finishCallback = finishCallback;
        }

        /// <summary>
        /// 登録したアクションに渡すパラメータを登録します。
        /// </summary>
        public void SetParam(object param)
        {
            _param = param;
        }

        /// <summary>
        /// ポーリング開始
        /// </summary>
        public void Start()
        {
            // Each Start call launches another loop; Finish stops every loop started before it.
            lock (_lockDoPolling)
            {
                _doPolling = true;
            }
            StartMain();
        }

        /// <summary>
        /// ポーリング終了
        /// </summary>
        public void Finish()
        {
            bool doPolling;
            lock (_lockDoPolling)
            {
                doPolling = _doPolling;
            }
            if (!doPolling) return;
            FinishMain();
            lock (_lockDoPolling)
            {
                _doPolling = false;
            }
        }

        /// <summary>
        /// PollingのMainロジック
        /// </summary>
        private void StartMain()
        {
            int generation;
            lock (_lockIsDoFinish)
            {
                generation = ++_generation;
            }
            Task.Run(() =>
            {
                Loop(generation);
            });
        }

        /// <summary>
        /// PollingのFinishロジック
        /// </summary>
        private void FinishMain()
        {
            lock (_lockIsDoFinish)
            {
                _finishedGeneration = _generation;
            }
        }

        /// <summary>
        /// ループ
        /// フィニッシュを押さないと抜けません　
        /// </summary>
        private void Loop(int generation)
        {
            while (true)
            {
                bool isDoFinish;
                lock (_lockIsDoFinish)
                {
                    // The check comes before each callback, so a loop stopped during its sleep
                    // exits up to one interval after Finish, without calling the action again.
                    isDoFinish = _finishedGeneration >= generation;
                }
                if(isDoFinish) break;
                // _param is read on every pass, so a SetParam call applies from the next call on.
                _callback.Invoke(_param);
                Thread.Sleep(_interval);
            }
            // Runs once for each loop that exits, so several running loops give several finish
            // calls.
            _finishCallback?.Invoke();
        }

    }
}
