/*
 * Runs a network discovery: Exec binds the socket, starts a receive task that gathers replies
 * until one second passes with no datagram, and broadcasts or sends one ENQ:network frame. Each
 * reply is stored unparsed. After the end callback fires, ConvertFromRcvList parses the stored
 * replies into device records, skipping any reply that lacks a required field.
 */
using System;
using System.Collections.Generic;


namespace Norvilia.Services
{
    public class AsRmipUdpQuery : AsRmipUdpManager
    {
        private readonly AsRmipUdpLib _udpLib;
        private readonly List<byte[]> _rcvList;


        //プロトコル文字列
        private readonly string UDP_PRTCL_ENQ = "ENQ:";
        /// <summary>
        /// Sent right after ENQ: as the inquiry value, with no title of its own.
        /// </summary>
        private readonly string UDP_PRTCL_NETWORK = "network";


        public AsRmipUdpQuery(Action onEnded)
        {
            _rcvList = new List<byte[]>();

            _udpLib = new AsRmipUdpLib(
                (rcvData) => 
                {
                    Recieve(rcvData);
                },
                onEnded);
        }


        public void Exec()
        {
            _rcvList.Clear();

            // Waits of up to 1000 ms per reply, so discovery ends one second after the last reply.
            _udpLib.Initialize(1000);

            _udpLib.RecieveQuery();     //一定時間受信待ちする別スレッドを立てる
            // The inquiry goes out after the receive task starts; the socket is already bound, so
            // early replies wait in it until read.
            SendNetworkInq();
        }



        //受信リストからローカル文字列に変換する
        public List<RcvInfo> ConvertFromRcvList()
        {
            var ret = new List<RcvInfo>();

            // Meant for use after the end callback, because the receiving task appends to this
            // list while the scan runs.
            foreach (var item in _rcvList)
            {
                RcvInfo convert = ConvertFromRcvData(item);
                if (convert != null)
                {
                    ret.Add(convert);
                }
            }

            return ret;
        }


        private void SendNetworkInq()
        {
            //送信リスト作ってバッファ作成
            List<byte> sndList = new List<byte>();

            // Frame: STX, "ENQ:network", one terminator byte, then ETX.
            sndList.Add(UDP_PRTCL_STX);

            AddString(sndList, UDP_PRTCL_ENQ);
            AddString(sndList, UDP_PRTCL_NETWORK);

            sndList.Add(UDP_PRTCL_TERMINAL);
            sndList.Add(UDP_PRTCL_ETX);

            byte[] sndData = sndList.ToArray();
            _udpLib.Send(sndData);

            AsLogRmip.LogSndNetInq(sndData);
        }

        private void Recieve(byte[] rcvData)
        {
            _rcvList.Add(rcvData);

            AsLogRmip.LogRecieve(rcvData);
        }

        private RcvInfo ConvertFromRcvData(byte[] src)
        {
            // Each field is tried only while all earlier ones succeeded, so the first missing
            // title or missing terminator stops the chain.
            bool ret = true;
            var dst = new RcvInfo();

            if (ret)
            {
                // A failed lookup leaves the field as an empty string, but the whole record is
                // then discarded.
                ret = ConvertFromRcvItem(UDP_PRTCL_MAC, src, out dst.macAddress);
            }
            if (ret)
            {
                ret = ConvertFromRcvItem(UDP_PRTCL_IPADR, src, out dst.ipAddress);
            }
            if (ret)
            {
                ret = ConvertFromRcvItem(UDP_PRTCL_MASK, src, out dst.subnetMask);
            }
            if (ret)
            {
                ret = ConvertFromRcvItem(UDP_PRTCL_GATEWAY, src, out dst.gateway);
            }
            if (ret)
            {
                ret = ConvertFromRcvItem(UDP_PRTCL_NAME, src, out dst.modelName);
            }


            if (ret)
            {
                return dst;
            }
            // Null tells ConvertFromRcvList to leave this reply out of its result.
            return null;
        }


        //Local classes
        public class RcvInfo
        {
            public string modelName;
            public string macAddress;
            public string ipAddress;
            public string subnetMask;
            public string gateway;
        }
    }
}
