/*
 * Writes scan and camera traffic to the log4net logger named "SCAN". Each public method picks a
 * LogAttribute and passes its message to one of two private Log overloads. The byte-array overload
 * turns the bytes into readable text with ByteArrayToString. The string overload chooses Info or
 * Error level from the attribute. Both prefix the line with a tag looked up in the CLogAttrStr
 * table, indexed by the attribute's enum value.
 */
using System;

namespace Norvilia
{
    public static class AsLogRmip
    {
        public static void LogSndNetInq(Byte[] byteMsg)
        {
            Log(LogAttribute.eSndNetInq, byteMsg);
        }

        public static void LogSndNetSet(Byte[] byteMsg)
        {
            Log(LogAttribute.eSndNetSet, byteMsg);
        }

        public static void LogSndCamInq(Byte[] byteMsg)
        {
            Log(LogAttribute.eSndCamInq, byteMsg);
        }

        public static void LogSndCamSet(Byte[] byteMsg)
        {
            Log(LogAttribute.eSndCamSet, byteMsg);
        }

        public static void LogRcvNetInq(string msg)
        {
            Log(LogAttribute.eRcvNetInq, msg);
        }
        public static void LogRcvCamInq(string msg)
        {
            Log(LogAttribute.eRcvCamInq, msg);
        }
        public static void LogRcvAck(string msg)
        {
            Log(LogAttribute.eRcvAck, msg);
        }
        public static void LogRcvNak(string msg)
        {
            Log(LogAttribute.eRcvNak, msg);
        }
        public static void LogRcvUnknown(string msg)
        {
            Log(LogAttribute.eRcvUnknown, msg);
        }


        public static void LogSuccess(string msg)
        {
            Log(LogAttribute.eSuccess, msg);
        }
        public static void LogFailure(string msg)
        {
            Log(LogAttribute.eFailure, msg);
        }
        public static void LogSymptom(string msg)
        {
            Log(LogAttribute.eSymptom, msg);
        }
        public static void LogNetworkErr(string msg)
        {
            Log(LogAttribute.eNetworkErr, msg);
        }

        public static void LogRecieve(Byte[] byteMsg)
        {
            Log(LogAttribute.eRecieve, byteMsg);
        }

        /// <summary>
        /// Only the four send attributes and eRecieve are accepted here. Any other attribute writes
        /// a fixed error line, and the bytes are not logged.
        /// </summary>
        private static void Log(LogAttribute attr, Byte[] byteMsg)
        {

            var tag = LogAttrStr.Val[(int)attr];
            if (attr == LogAttribute.eSndNetInq || attr == LogAttribute.eSndNetSet ||
                attr == LogAttribute.eSndCamInq || attr == LogAttribute.eSndCamSet ||
                attr == LogAttribute.eRecieve )
            {
                // A null byteMsg throws when ByteArrayToString reads its Length. An empty array
                // gives an empty string, so the line is just the tag and a trailing space.
                var s = ByteArrayToString(byteMsg);
                logger.Info(tag + " " + s);
            }
            else
                logger.Error("Not supported log format from binary array.");
        }

        /// <summary>
        /// 文字列版
        /// </summary>
        /// <param name="attr"></param>
        /// <param name="msg"></param>
        private static void Log(LogAttribute attr, string msg)
        {
            // Each attribute can reach only one of the two overloads through the public methods.
            // If a send attribute or eRecieve came here, the else branch would log "Not supported
            // log format." and drop msg.
            var tag = LogAttrStr.Val[(int)attr];
            // The five receive attributes and eSuccess are logged at Info level.
            if (attr == LogAttribute.eRcvNetInq ||
                attr == LogAttribute.eRcvCamInq ||
                attr == LogAttribute.eRcvAck ||
                attr == LogAttribute.eRcvNak ||
                attr == LogAttribute.eRcvUnknown ||
                attr == LogAttribute.eSuccess)
            {
                logger.Info(tag + " " + msg);
            }
            else if (attr == LogAttribute.eFailure ||
                     attr == LogAttribute.eSymptom ||
                     attr == LogAttribute.eNetworkErr)
            {
                // eFailure, eSymptom and eNetworkErr are logged at Error level, so they can be
                // filtered apart from normal traffic.
                logger.Error(tag + " " + msg);
            }
            else
                logger.Error("Not supported log format.");
        }


        /// <summary>
        /// Both static fields are built once, when the class is first used, and every later call
        /// shares them.
        /// </summary>
        private static readonly CLogAttrStr LogAttrStr = new CLogAttrStr();
        private static readonly log4net.ILog logger = log4net.LogManager.GetLogger("SCAN");

        /// <summary>
        /// Each enum value is used as an index into CLogAttrStr.Val. Any new attribute must go
        /// before eNumAttribute and get a tag in the constructor, or its lookup returns null.
        /// </summary>
        public enum LogAttribute
        {
            eSndNetInq,
            eSndNetSet,
            eSndCamInq,
            eSndCamSet,
            eRcvNetInq,
            eRcvCamInq,
            eRcvAck,
            eRcvNak,
            eRcvUnknown,
            eSuccess,
            eFailure,
            eSymptom,
            eNetworkErr,

            eRecieve,
            /// <summary>
            /// eNumAttribute must stay last, because its value (14) sets the length of the tag
            /// array.
            /// </summary>
            eNumAttribute
        };

        /// <summary>
        /// ログに吐き出す文字列の定数
        /// 300行は何もNewしないで参照が欲しかったからclass
        /// </summary>
        public class CLogAttrStr
        {
            public readonly string[] Val;
            public CLogAttrStr()
            {
                // The array length comes from the count marker, so the indices 0 to 13 of the
                // attributes above always fit.
                Val = new string[(int)LogAttribute.eNumAttribute];
                Val[(int)LogAttribute.eSndNetInq] = "[SND/NETINQ]";
                Val[(int)LogAttribute.eSndNetSet] = "[SND/NETSET]";
                Val[(int)LogAttribute.eSndCamInq] = "[SND/CAMINQ]";
                Val[(int)LogAttribute.eSndCamSet] = "[SND/CAMSET]";
                Val[(int)LogAttribute.eRcvNetInq] = "[RCV/NETINQ]";
                Val[(int)LogAttribute.eRcvCamInq] = "[RCV/CAMINQ]";
                Val[(int)LogAttribute.eRcvAck] = "[RCV/ACK]";
                Val[(int)LogAttribute.eRcvNak] = "[RCV/NAK]";
                Val[(int)LogAttribute.eRcvUnknown] = "[RCV/UNKNOWN]";
                Val[(int)LogAttribute.eSuccess] = "[SUCCESS]";
                Val[(int)LogAttribute.eFailure] = "[FAILURE]";
                Val[(int)LogAttribute.eSymptom] = "[SYMPTOM]";
                Val[(int)LogAttribute.eNetworkErr] = "[NETWORKERR]";
                Val[(int)LogAttribute.eRecieve] = "[RECIEVE]";
            }
        }

        /// <summary>
        /// AsMngCamで利用していたが修正に伴って不要になった
        /// </summary>
        /// <param name="src"></param>
        /// <returns></returns>
        private static string ByteArrayToString(byte[] src)
        {
            var dest = "";
            for (var i = 0; i < src.Length; i++)
            {
                // Printable ASCII (0x20 space to 0x7E tilde) is copied as a character. Every other
                // byte becomes \x with two lowercase hex digits. For example, bytes 0x41 0x0D 0x0A
                // give "A\x0d\x0a".
                if (0x20 <= src[i] && src[i] <= 0x7E)
                {
                    // Byte Array to ASCII
                    dest += ((char)src[i]).ToString();
                }
                else
                {
                    // Byta Array to Hex String
                    dest += "\\x" + $"{src[i]:x2}";
                }
            }

            // The result has one character per printable byte and four per escaped byte.
            return dest;
        }

    }
}
