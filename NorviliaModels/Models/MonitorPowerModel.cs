/*
 * Switches a monitor's MicActive setting on or off through a CGI set request. Once the device
 * answers OK, it asks MonitorInqGainMuteModel to read back gain and mute for the same monitor.
 * Power stores the target and credentials in fields before sending, because the response callback
 * reads them from there rather than receiving them as arguments. Each call creates a new
 * AsCgiManagerSet, which replaces the previous instance.
 */
using Norvilia.Services;

using System.Net;

namespace Norvilia.Models
{
    /***************************************************************************************************/
    /// <summary>
    ///     モニター - 開始モデルクラス
    /// </summary>
    /***************************************************************************************************/
    public class MonitorPowerModel
    {
        /// <summary>
        /// Passed as the timeout argument of each new AsCgiManagerSet.
        /// </summary>
        const int KTimeout = 1000;
        private AsCgiManagerSet _cgiSet;
        /// <summary>
        /// Follow-up model, used only after a set request is answered with OK.
        /// </summary>
        private readonly MonitorInqGainMuteModel _monitorInqGainModel;

        /// <summary>
        /// These four fields carry the call's arguments to Responce. A second Power call before the
        /// first response arrives overwrites them, so that first response then reads the newer
        /// values.
        /// </summary>
        private string _ipAddress;
        private string _username;
        private string _cryptokey;
        private MonitorInfo _monitorInfo;

        /***********************************************************************************************/
        /// <summary>
        ///     コンストラクタ
        /// </summary>
        /// <param name="monitorInqGainModel">  モニタリングCGI照会ゲインModelインスタンス        </param>
        /***********************************************************************************************/
        public MonitorPowerModel(MonitorInqGainMuteModel monitorInqGainModel)
        {
            _monitorInqGainModel = monitorInqGainModel;
        }

        /***********************************************************************************************/
        /// <summary>
        ///     開始
        /// </summary>
        /// <param name="ipAddress">            IPアドレス                                          </param>
        /// <param name="username">             ユーザー名                                          </param>
        /// <param name="cryptokey">            暗号キー                                            </param>   
        /// <param name="active">               開始フラグ                                          </param>
        /// <param name="monitorInfo">          モニター情報                                        </param>
        /***********************************************************************************************/
        public void Power(string ipAddress, string username, string cryptokey, bool active, MonitorInfo monitorInfo)
        {
            // Saved before the request is sent, so they are already in place when the response
            // callback runs.
            _ipAddress = ipAddress;
            _username = username;
            _cryptokey = cryptokey;
            _monitorInfo = monitorInfo;

            // cryptokey is passed as the password argument of the set instance.
            InitSet(ipAddress, username, cryptokey);
            TrySet(active);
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
            _cgiSet = new AsCgiManagerSet(ipAddress, timeout, user, pass, false);          // セット管理インスタンス
        }

        /***********************************************************************************************/
        /// <summary>
        ///     開始設定
        /// </summary>
        /// <param name="active">           開始フラグ      </param>
        /***********************************************************************************************/
        private void TrySet(bool active)
        {
            // active maps to "on", and false maps to "off".
            string value = "off";                                           // 値
            if (active) { value = "on"; }

            // CGI設定
            string path = "MicActive";
            _cgiSet.Set(path, value, (statusCode) =>
            {
                Responce(statusCode);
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
            // Only HTTP 200 triggers the read-back. Any other status leaves the monitor info
            // unchanged here.
            if (statusCode == HttpStatusCode.OK)
            {
                // ゲイン・Mute取得
                _monitorInqGainModel.InqGain(_ipAddress, _username, _cryptokey, _monitorInfo);
            }
        }

    }
}
