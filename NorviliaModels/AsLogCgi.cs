using System;
using System.IO;
using System.Net;
using Norvilia.Services;


namespace Norvilia
{
    /// <summary>
    /// クラウドログ
    /// </summary>
    public static class AsLogCgi
    {
        /// <summary>
        /// Loads the log configuration shipped beside the program (log4net.config), which writes
        /// "CGI" and "SCAN" each to its own file in the config file's folder. Called once at start.
        /// </summary>
        public static void Configure()
        {
            log4net.GlobalContext.Properties["ConfigDir"] = new AsJsonService(null).ConfigDir();
            log4net.Config.XmlConfigurator.Configure(new FileInfo(Path.Combine(AppContext.BaseDirectory, "log4net.config")));
        }

        /// <summary>
        /// lCgI/lCgOに対してリソースリークを防止するために使い捨てのメソッドを用意しました
        /// 
        /// クラウドログのINQ送信時記録
        /// </summary>
        /// <param name="cnt"></param>
        /// <param name="url"></param>
        public static void LogInqSnd( int cnt, string url )
        {
            LogSndMain(LogAttribute.KInqSnd, cnt, url);
        }

        /// <summary>
        /// クラウドログのSET送信時記録
        /// </summary>
        /// <param name="cnt"></param>
        /// <param name="url"></param>
        public static void LogSetSnd(int cnt, string url)
        {
            LogSndMain(LogAttribute.KSetSnd, cnt, url);
        }

        /// <summary>
        /// 2020/12/02 新規通信仕様変更対応
        /// クラウドログのUPLOAD送信時記録
        /// </summary>
        /// <param name="cnt"></param>
        /// <param name="url"></param>
        public static void LogUploadSnd(int cnt, string url)
        {
            LogSndMain(LogAttribute.KUploadSnd, cnt, url);
        }

        /// <summary>
        /// INQ応答の記録
        ///  responseData:HTTP_StatusCodeが200のとき、レスポンスのボディを格納する
        /// </summary>
        /// <param name="cnt"></param>
        /// <param name="statusCode"></param>
        /// <param name="responseData"></param>
        public static void LogInqRes(int cnt, HttpStatusCode statusCode, string responseData )
        {
            LogInqResMain(LogAttribute.KInqRes, cnt, statusCode, responseData);
        }

        /// <summary>
        /// SET応答の記録
        /// </summary>
        /// <param name="cnt"></param>
        /// <param name="statusCode"></param>
        public static void LogSetRes(int cnt, HttpStatusCode statusCode)
        {
            LogSettingResMain(LogAttribute.KSetRes, cnt, statusCode);
        }

        /// <summary>
        /// The UPLOAD reply reuses the SET reply writer, so it logs the status only and never a
        /// body.
        /// </summary>
        public static void LogUploadRes(int cnt, HttpStatusCode statusCode)
        {
            LogSettingResMain(LogAttribute.KUploadRes, cnt, statusCode);
        }

        /// <summary>
        /// Built once when the class is first touched, so the tag table is shared by every call.
        /// </summary>
        private static readonly CLogAttrStr LogAttrStr = new CLogAttrStr();
        /// <summary>
        /// All cloud traffic goes to the log4net logger named "CGI", which lets the configuration
        /// route it apart from scanner messages.
        /// </summary>
        private static readonly log4net.ILog logger = log4net.LogManager.GetLogger("CGI");

        /// <summary>
        /// ログのインデックスを保持するnum
        /// </summary>
        public enum LogAttribute
        {
            /// <summary>
            /// Members are paired send then reply per request kind, and kNum must stay last because
            /// it sizes the tag array.
            /// </summary>
            KInqSnd, KInqRes,
            KSetSnd, KSetRes,
            KUploadSnd, KUploadRes,
            kNum
        };

        /// <summary>
        /// 送信のログの吐き出し実体
        /// </summary>
        private static void LogSndMain(LogAttribute attr, int cnt, string url)
        {
            // The enum value is used directly as an index into Val, so every LogAttribute member
            // except kNum must have a string set in CLogAttrStr or the tag comes out null.
            var tag = LogAttrStr.Val[(int)attr];
            // The tag already ends in a colon and the count follows it with no space, so the third
            // INQ send reads "[INQ/SND:3] " followed by the url.
            logger.Info( "[" + tag + cnt.ToString() + "] " + url );
        }

        /// <summary>
        /// INQ応答のログの吐き出し実体
        /// </summary>
        /// <param name="attr">INQ?</param>
        /// <param name="cnt">送信回数</param>
        /// <param name="statusCode">受信結果</param>
        /// <param name="responseData">200だったらボディ</param>
        private static void LogInqResMain(LogAttribute attr, int cnt, HttpStatusCode statusCode, string responseData)
        {
            var tag = LogAttrStr.Val[(int)attr];
            // Only an OK reply carries the body into the log; any other status, including other
            // 2xx codes, logs the status name alone.
            if (statusCode == HttpStatusCode.OK)
                logger.Info( "[" + tag + cnt.ToString() + "] statusCode:" + statusCode.ToString() + " responseData:" + responseData );
            else
                logger.Info( "[" + tag + cnt.ToString() + "] statusCode:" + statusCode.ToString() );
        }

        /// <summary>
        /// Set応答の記録
        /// </summary>
        /// <param name="attr"></param>
        /// <param name="cnt"></param>
        /// <param name="statusCode"></param>
        private static void LogSettingResMain(LogAttribute attr, int cnt, HttpStatusCode statusCode)
        {
            var tag = LogAttrStr.Val[(int)attr];
            logger.Info( "[" + tag + cnt.ToString() + "] statusCode:" + statusCode.ToString() );
        }

        /// <summary>
        /// ログに吐き出す文字列の定数
        /// 300行は何もNewしないで参照が欲しかったからclass
        /// </summary>
        public class CLogAttrStr
        {
            public readonly string [] Val;
            public CLogAttrStr()
            {
                // The array length follows kNum, so a new member added before kNum gets a slot but
                // stays null until a line is added here.
                Val = new string[(int)LogAttribute.kNum];
                Val[(int)LogAttribute.KInqSnd]    = "INQ/SND:";
                Val[(int)LogAttribute.KInqRes]    = "INQ/RES:";
                Val[(int)LogAttribute.KSetSnd]    = "SET/SND:";
                Val[(int)LogAttribute.KSetRes]    = "SET/RES:";
                Val[(int)LogAttribute.KUploadSnd] = "UPLOAD/SND:";
                Val[(int)LogAttribute.KUploadRes] = "UPLOAD/RES:";
            }
        }


    } // end of class
} // end of namespace 
