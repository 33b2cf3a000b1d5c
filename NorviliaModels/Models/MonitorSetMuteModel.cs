using Norvilia.Services;

using System.Net;

namespace Norvilia.Models
{
    /***************************************************************************************************/
    /// <summary>
    ///     モニター - Muteセットモデルクラス
    /// </summary>
    /***************************************************************************************************/
    public class MonitorSetMuteModel
    {
        const int KTimeout = 1000;
        private AsCgiManagerSet _cgiSet;

        /***********************************************************************************************/
        /// <summary>
        ///     Mute有効設定
        /// </summary>
        /// <param name="ipAddress">    IPアドレス      </param>
        /// <param name="username">     Username        </param>
        /// <param name="password">     Password        </param>
        /// <param name="mute">         Muteフラグ      </param>
        /// <param name="callback">     コールバック    </param>
        /***********************************************************************************************/
        public void Mute(string ipAddress, string username, string password, bool mute, System.Action callback)
        {
            InitSet(ipAddress, username, password);
            TrySet(mute, callback);
        }

        /***********************************************************************************************/
        /// <summary>
        ///     Set初期化
        /// </summary>
        /// <param name="ipAddress">    IPアドレス      </param>
        /// <param name="user">         User名          </param>
        /// <param name="pass">         Pass名          </param>
        /***********************************************************************************************/
        private void InitSet(string ipAddress, string user, string pass)
        {
            // セット準備
            int timeout = KTimeout;                                                      // タイムアウト時間
            // A new set instance per call; the timeout is KTimeout, 1000 ms.
            _cgiSet = new AsCgiManagerSet(ipAddress, timeout, user, pass, false);          // セット管理インスタンス
        }

        /***********************************************************************************************/
        /// <summary>
        ///     Mute有効設定
        /// </summary>
        /// <param name="mute">             Muteフラグ      </param>
        /// <param name="callback">         コールバック    </param>
        /***********************************************************************************************/
        private void TrySet(bool mute, System.Action callback)
        {
            string value = "off";                                           // 値
            // Mute true is sent as "on", the same value SetData_Ch1OutputSetting reads back as
            // muted.
            if (mute) { value = "on"; }

            // CGI設定
            string path = "Ch1MicMute";
            // Writes the same key the poller reads in SetData_Ch1OutputSetting, so the next poll
            // round shows the new mute state.
            _cgiSet.Set(path, value, (statusCode) =>
            {
                Responce(statusCode);
                // The callback runs whatever status came back, including failures.
                callback();
            });
        }

        /***********************************************************************************************/
        /// <summary>
        ///     レスポンス受信処理
        /// </summary>
        /// <param name="statusCode">   ステータスコード    </param>
        /***********************************************************************************************/
        private void Responce(HttpStatusCode statusCode)
        {
        }
    }
}
