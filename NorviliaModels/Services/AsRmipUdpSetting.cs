/*
 * Sends network settings to devices and gathers their answers. Exec binds the socket and starts a
 * receive task that stops after as many replies as there are entries, or at the first one-second
 * timeout. It then sends one frame per entry, each carrying the MAC, IP address, mask, gateway and
 * name fields in the shared title and terminator format. After the end callback fires,
 * ConvertFromRcvList turns each stored reply into an Ack, Nak or Unknown result tagged with the
 * MAC text from the reply.
 */
using System;
using System.Collections.Generic;


namespace Norvilia.Services
{
    public class AsRmipUdpSetting : AsRmipUdpManager
    {
        private readonly AsRmipUdpLib _udpLib;
        private readonly List<byte[]> _rcvList;


        //プロトコル文字列
        private readonly string UDP_PRTCL_ACK = "ACK:";
        private readonly string UDP_PRTCL_NAK = "NAK:";


        public AsRmipUdpSetting(Action onEnded)
        {
            _rcvList = new List<byte[]>();

            _udpLib = new AsRmipUdpLib(
                (rcvData) =>
                {
                    Recieve(rcvData);
                },
                onEnded);
        }


        //送信リスト分を送信し、同じ回数受信（Ack/Nack）を待って終了
        public void Exec(List<SndInfo> sndList)
        {
            _rcvList.Clear();

            _udpLib.Initialize(1000);

            // One reply is expected per frame; fewer replies end the wait through the one-second
            // timeout instead.
            _udpLib.RecieveSetting(sndList.Count);

            // Frames go out back to back, in list order, after the receive task has started.
            SendList(sndList);      //送信リストの数だけ送る
        }


        //受信リストからローカル文字列に変換する
        public List<RcvInfo> ConvertFromRcvList()
        {
            // Read after the end callback, since the receiving task fills the list during the
            // exchange.
            var ret = new List<RcvInfo>();

            foreach (var item in _rcvList)
            {
                RcvInfo convert = ConvertFromRcvData(item);
                // Every stored reply yields an entry, so the result count matches the number of
                // datagrams received, not the number sent.
                ret.Add(convert);
            }

            return ret;
        }



        private void SendList(List<SndInfo> sndList)
        {
            foreach (var sndInfo in sndList)
            {
                SendMain(sndInfo);
            }
        }
        private void SendMain(SndInfo sndInfo)
        {
            //送信リスト作ってバッファ作成
            List<byte> sndList = new List<byte>();

            // Every field, the last one included, ends in its own terminator, and ETX follows the
            // final one.
            sndList.Add(UDP_PRTCL_STX);

            AddString(sndList, UDP_PRTCL_MAC);
            // Encoding.ASCII.GetBytes throws on a null string, so each SndInfo field must be set,
            // even if only to an empty string.
            AddString(sndList, sndInfo.macAddress);
            sndList.Add(UDP_PRTCL_TERMINAL);

            AddString(sndList, UDP_PRTCL_IPADR);
            AddString(sndList, sndInfo.ipAddress);
            sndList.Add(UDP_PRTCL_TERMINAL);

            AddString(sndList, UDP_PRTCL_MASK);
            AddString(sndList, sndInfo.subnetMask);
            sndList.Add(UDP_PRTCL_TERMINAL);

            AddString(sndList, UDP_PRTCL_GATEWAY);
            AddString(sndList, sndInfo.gateway);
            sndList.Add(UDP_PRTCL_TERMINAL);

            AddString(sndList, UDP_PRTCL_NAME);
            AddString(sndList, sndInfo.modelName);
            sndList.Add(UDP_PRTCL_TERMINAL);

            sndList.Add(UDP_PRTCL_ETX);

            //送信
            byte[] sndData = sndList.ToArray();

            _udpLib.Send(sndData);

            AsLogRmip.LogSndNetSet(sndData);
        }

        private void Recieve(byte[] rcvData)
        {
            _rcvList.Add(rcvData);

            AsLogRmip.LogRecieve(rcvData);
        }

        private RcvInfo ConvertFromRcvData(byte[] src)
        {
            var dst = new RcvInfo();

            string content;
            // ACK is checked first, so a reply that contains both titles counts as an Ack.
            if (ConvertFromRcvItem(UDP_PRTCL_ACK, src, out content))
            {
                dst.macAddress = content;
                dst.rcvType = RcvType.RcvType_Ack;
            }
            else if (ConvertFromRcvItem(UDP_PRTCL_NAK, src, out content))
            {
                dst.macAddress = content;
                dst.rcvType = RcvType.RcvType_Nak;
            }

            // A reply with neither title comes back with RcvType_Unknown and a null MAC.
            return dst;
        }


        //Local classes
        public class SndInfo
        {
            public string modelName;
            public string macAddress;
            public string ipAddress;
            public string subnetMask;
            public string gateway;
        }

        public class RcvInfo
        {
            /// <summary>
            /// Defaults to RcvType_Unknown, the first enum value, until an ACK or NAK title is
            /// found.
            /// </summary>
            public RcvType rcvType;
            public string macAddress;
        }
        public enum RcvType
        {
            RcvType_Unknown,
            RcvType_Ack,
            RcvType_Nak
        }
    }
}
