/*
 * Exchanges raw UDP datagrams with a fixed server port, either at an address from the
 * NORVILIA_RMIP_ADDRESS environment variable or by broadcast. Initialize must run first, because
 * it creates and binds the socket that Send and both receive loops share. RecieveQuery and
 * RecieveSetting each start a background task that hands every accepted datagram to the first
 * constructor callback. That task stops on a receive error, a timeout or a reply limit, then
 * closes the socket and calls the second callback.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;


namespace Norvilia.Services
{
    public class AsRmipUdpLib
    {
        /// <summary>
        /// Runs on the receiving task, and each call gets its own array sized to the datagram, so
        /// the caller may keep it.
        /// </summary>
        private readonly Action<byte[]> _setRcvData;
        /// <summary>
        /// Runs once per receive loop, on the receiving task, after the socket is already closed.
        /// </summary>
        private readonly Action _onEnded;

        private Socket _socket;
        private IPEndPoint _remote;

        private readonly int SERV_PORT = 42380;
        /// <summary>
        /// Largest datagram accepted; the receive buffers are one byte larger, so a datagram that
        /// fills the extra byte is dropped rather than passed on truncated.
        /// </summary>
        private readonly int UDP_RCV_BUFF_MAX = 204800;


        public AsRmipUdpLib(
            Action<byte[]> setRcvData,
            Action onEnded)
        {
            _setRcvData = setRcvData;
            _onEnded = onEnded;
        }

        public void Initialize(int rcvTimeout)
        {
            //SOCKET定義
            _socket = new Socket(SocketType.Dgram, ProtocolType.Udp);

            //ポート、IPAD取得用
            string address = Environment.GetEnvironmentVariable("NORVILIA_RMIP_ADDRESS");
            // An unset or empty variable falls back to the limited broadcast address, which works
            // only because EnableBroadcast is set below.
            _remote = new IPEndPoint(IPAddress.Parse(string.IsNullOrEmpty(address) ? "255.255.255.255" : address), SERV_PORT);

            // Milliseconds; a wait longer than this ends either receive loop through the TimedOut
            // branch.
            _socket.ReceiveTimeout = rcvTimeout;
            _socket.Ttl = 64;
            _socket.EnableBroadcast = true;

            //受信用の定義
            IPEndPoint myIP = new IPEndPoint(IPAddress.Any, 0);
            // Binds to any local address and an ephemeral port, so replies to our sends arrive
            // here and ReceiveFrom can be called before anything is sent.
            _socket.Bind(myIP);

            AsLogRmip.LogSuccess("SCAN socket initialized.");
        }


        public void RecieveQuery()
        {
            Task.Run(() =>
            {
                RecieveQueryThread();
            });
        }
        public void RecieveSetting(int maxNumRcvData)
        {
            Task.Run(() =>
            {
                RecieveSettingThread(maxNumRcvData);
            });
        }


        public void Send(byte[] buffer)
        {
            _socket.SendTo(buffer, _remote);
        }


        private void RecieveQueryThread()
        {
            int rcvSize;
            var rcv = new byte[UDP_RCV_BUFF_MAX + 1];
            // ReceiveFrom fills this with the sender's address, which is not used afterwards.
            EndPoint ep = _remote;

            while (true)
            {
                try
                {
                    rcvSize = _socket.ReceiveFrom(rcv, ref ep);
                    // Zero-length datagrams and datagrams of exactly UDP_RCV_BUFF_MAX + 1 bytes
                    // are ignored, and the loop keeps waiting.
                    if (rcvSize > 0 && rcvSize <= UDP_RCV_BUFF_MAX)
                    {
                        var rcvData = new byte[rcvSize];
                        for (int i = 0; i < rcvSize; ++i)
                        {
                            rcvData[i] = rcv[i];
                        }
                        _setRcvData(rcvData);
                    }
                }
                catch (SocketException e)
                {
                    // A timeout is the normal way the scan ends, so only other socket errors are
                    // logged.
                    if (e.SocketErrorCode != SocketError.TimedOut)
                    {
                        AsLogRmip.LogNetworkErr("Error : ReceiveFrom");
                    }
                    break;
                }
            }
            // Closing here means Initialize must be called again before the next Send or receive.
            _socket.Close();

            AsLogRmip.LogSuccess("SCAN socket closed.\n");

            _onEnded();
        }


        //受信待機中に受信したデータ数が引数回数に達するか、タイムアウトするまで待機
        private void RecieveSettingThread(int maxNumRcvData)
        {
            int rcvSize;
            var rcv = new byte[UDP_RCV_BUFF_MAX + 1];
            EndPoint ep = _remote;

            // Counts receive attempts, dropped datagrams included; with 3 entries it stops after 3
            // datagrams or at the first timeout, and with 0 it closes at once and reports the end.
            for (int i = 0; i < maxNumRcvData; ++i)
            {
                try
                {
                    rcvSize = _socket.ReceiveFrom(rcv, ref ep);
                    if (0 < rcvSize && rcvSize <= UDP_RCV_BUFF_MAX)
                    {
                        var rcvData = new byte[rcvSize];
                        for (int j = 0; j < rcvSize; ++j)
                        {
                            rcvData[j] = rcv[j];
                        }
                        _setRcvData(rcvData);
                    }
                }
                catch (SocketException e)
                {
                    if (e.SocketErrorCode != SocketError.TimedOut)
                    {
                        AsLogRmip.LogNetworkErr("Error : ReceiveFrom");
                    }
                    break;
                }
            }

            _socket.Close();

            AsLogRmip.LogSuccess("SCAN socket closed.\n");

            _onEnded();
        }
    }
}
