// A plain stand-in for the networked microphone, used for tests and tries on this machine.
// Written from the program's callers (the CGI models and the UDP code in NorviliaModels/Services)
// and DEVICE.md; it is not the real device's software.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Norvilia.DeviceStub
{
    /// <summary>What the stand-in plays, and how long its slow actions take (ms): after Update=on,
    /// UpdateState stays idle UpdateIdleMs, is busy UpdateBusyMs, then HTTP is away UpdateMs.</summary>
    public sealed class DeviceOptions
    {
        public int Count { get; set; } = 1;
        public string FirstIp { get; set; } = "127.0.0.2";
        public int HttpPort { get; set; } = 80;
        public string UdpAddress { get; set; } = "127.0.0.1";
        public int UdpPort { get; set; } = 42380;
        public int CalibrationMs { get; set; } = 3000;
        public int UpdateIdleMs { get; set; } = 500;
        public int UpdateBusyMs { get; set; } = 2000;
        public int UpdateMs { get; set; } = 5000;
        public int RebootMs { get; set; } = 5000;
        /// <summary>Gets one line per notable event; null for silence.</summary>
        public Action<string> Log { get; set; }
    }

    /// <summary>Plays Count devices: HTTP on each device's own address, UDP discovery for all.
    /// Start once; Dispose (or Stop) ends it.</summary>
    public sealed class DeviceHost : IDisposable
    {
        private readonly CancellationTokenSource _cts = new CancellationTokenSource();
        private UdpClient _udp;

        public DeviceOptions Options { get; }
        public IReadOnlyList<Device> Devices { get; }

        public DeviceHost(DeviceOptions options = null)
        {
            Options = options ?? new DeviceOptions();
            byte[] first = IPAddress.Parse(Options.FirstIp).GetAddressBytes();
            uint baseIp = (uint)(first[0] << 24 | first[1] << 16 | first[2] << 8 | first[3]);
            var list = new List<Device>();
            for (int n = 1; n <= Options.Count; n++)
            {
                uint a = baseIp + (uint)(n - 1);
                string ip = $"{a >> 24}.{(a >> 16) & 255}.{(a >> 8) & 255}.{a & 255}";
                list.Add(new Device(this, n, ip));
            }
            Devices = list;
        }

        internal CancellationToken Token => _cts.Token;

        internal void Log(string line) => Options.Log?.Invoke(line);

        public void Start()
        {
            _udp = new UdpClient(new IPEndPoint(IPAddress.Parse(Options.UdpAddress), Options.UdpPort));
            foreach (var d in Devices)
                if (!d.StartListening()) { Stop(); throw new InvalidOperationException($"cannot listen on {d.Ip}:{Options.HttpPort}"); }
            Task.Run(UdpLoop);
            Log($"UDP on {Options.UdpAddress}:{Options.UdpPort}");
        }

        public void Stop()
        {
            if (_cts.IsCancellationRequested) return;
            _cts.Cancel();
            _udp?.Dispose();
            foreach (var d in Devices) d.StopListening();
        }

        public void Dispose() => Stop();

        internal bool IsIpTaken(string ip, Device except)
        {
            foreach (var d in Devices) if (d != except && d.Ip == ip) return true;
            return false;
        }

        private async Task UdpLoop()
        {
            while (!_cts.IsCancellationRequested)
            {
                UdpReceiveResult r;
                try { r = await _udp.ReceiveAsync(_cts.Token); }
                catch (OperationCanceledException) { break; }
                catch (ObjectDisposedException) { break; }
                catch (SocketException) { continue; }
                try { HandleUdp(r.Buffer, r.RemoteEndPoint); }
                catch (Exception e) { Log("UDP error: " + e.Message); }
            }
        }

        private void HandleUdp(byte[] data, IPEndPoint from)
        {
            var items = ParseFrame(data);
            if (items.TryGetValue("ENQ", out string enq))
            {
                foreach (var d in Devices)
                    if (enq == "network" && d.IsAnswering) Send(Frame("MAC:" + d.Mac, "IPADR:" + d.Ip, "MASK:" + d.Mask, "GATEWAY:" + d.Gateway, "NAME:" + d.Name), from);
                Log($"UDP ENQ:{enq} from {from}");
                return;
            }
            if (!items.TryGetValue("MAC", out string mac) || !items.TryGetValue("IPADR", out string ip)) return;
            Device dev = null;
            foreach (var d in Devices) if (string.Equals(d.Mac, mac.Replace(':', '-'), StringComparison.OrdinalIgnoreCase)) dev = d;
            if (dev == null || !dev.IsAnswering) return;
            items.TryGetValue("MASK", out string mask);
            items.TryGetValue("GATEWAY", out string gateway);
            items.TryGetValue("NAME", out string name);
            bool ok = dev.ApplyNetwork(ip, mask, gateway, name);
            Send(Frame((ok ? "ACK:" : "NAK:") + dev.Mac), from);
            Log($"UDP setting {dev.Mac} -> {ip} {mask} {gateway}: {(ok ? "ACK" : "NAK")}");
        }

        private void Send(byte[] frame, IPEndPoint to)
        {
            try { _udp.Send(frame, frame.Length, to); } catch (Exception e) { Log("UDP send: " + e.Message); }
        }

        /// <summary>0x02, then items "TITLE:value" each ended by 0xFF, then 0x03 (ASCII).</summary>
        public static byte[] Frame(params string[] items)
        {
            var bytes = new List<byte> { 0x02 };
            foreach (string item in items)
            {
                bytes.AddRange(Encoding.ASCII.GetBytes(item));
                bytes.Add(0xFF);
            }
            bytes.Add(0x03);
            return bytes.ToArray();
        }

        public static Dictionary<string, string> ParseFrame(byte[] data)
        {
            var items = new Dictionary<string, string>();
            if (data.Length < 2 || data[0] != 0x02 || data[data.Length - 1] != 0x03) return items;
            int start = 1;
            for (int i = 1; i < data.Length - 1; i++)
            {
                if (data[i] != 0xFF) continue;
                string s = Encoding.ASCII.GetString(data, start, i - start);
                int colon = s.IndexOf(':');
                if (colon > 0) items[s.Substring(0, colon)] = s.Substring(colon + 1);
                start = i + 1;
            }
            return items;
        }
    }
}
