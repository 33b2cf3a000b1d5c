using Norvilia.Services;

using System.Net;

namespace Norvilia.Models
{
    /***************************************************************************************************/
    /// <summary>
    ///     モニター - Ledセットモデルクラス
    /// </summary>
    /***************************************************************************************************/
    public class MonitorLedModel
    {
        const int KTimeout = 1000;
        private AsCgiManagerSet _cgiSet;

        /***********************************************************************************************/
        /// <summary>
        ///     Led有効設定
        /// </summary>
        /// <param name="ipAddress">    IPアドレス      </param>
        /// <param name="username">     Username        </param>
        /// <param name="password">     Password        </param>
        /// <param name="enable">       有効フラグ      </param>
        /// <param name="callback">     コールバック    </param>
        /***********************************************************************************************/
        public void LedEnable(string ipAddress, string username, string password, bool enable, System.Action callback)
        {
            InitSet(ipAddress, username, password);
            TrySet(enable, callback);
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
            // A new set instance is made per call, so a later LedEnable replaces the field while
            // an earlier request may still be in flight.
            _cgiSet = new AsCgiManagerSet(ipAddress, timeout, user, pass, false);          // セット管理インスタンス
        }

        /***********************************************************************************************/
        /// <summary>
        ///     Led有効設定
        /// </summary>
        /// <param name="enable">           有効フラグ      </param>
        /// <param name="callback">         コールバック    </param>
        /***********************************************************************************************/
        private void TrySet(bool enable, System.Action callback)
        {
            string value = "off";                                           // 値
            // The unit takes the strings "on" and "off", not a boolean.
            if (enable) { value = "on"; }

            // CGI設定
            string path = "StatusLedEnable";
            // The callback runs only from the response handler, so the caller hears nothing until
            // the unit replies or the request times out.
            _cgiSet.Set(path, value, (statusCode) =>
            {
                Responce(statusCode);
                // The status code is passed to an empty handler, so the callback fires whether or
                // not the unit accepted the change.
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
