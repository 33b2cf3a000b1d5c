// A plain stand-in for the networked microphone, used for tests and tries on this machine.
// Written from the program's callers (the key names and value words the models read and send)
// and DEVICE.md; it is not the real device's software.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Norvilia.DeviceStub
{
    /// <summary>One microphone: its discovery data, login and the values behind the CGI groups.</summary>
    public sealed partial class Device
    {
        /// <summary>The keys each inquiry group answers with, in order.</summary>
        public static readonly IReadOnlyDictionary<string, string[]> Groups = new Dictionary<string, string[]>
        {
            ["network"] = new[] { "MacAddress" },
            ["system"] = new[] { "Serial", "ModelName", "SoftVersion" },
            ["mic-information"] = new[] { "MicName", "MicDescription", "MicPath1", "MicPath2", "MicPath3", "AudioDeviceName" },
            ["mic-setting"] = new[] { "MicActive" },
            ["ch1-dsp-setting"] = new[] { "Ch1OutputLevel", "Ch1AutoLimiter", "Ch1CaptureRange", "Ch1NoiseCanceller", "Ch1FeedbackReducer",
                "Ch1NoiseGateEnable", "Ch1NoiseGate", "Ch1Equalizer60Hz", "Ch1Equalizer250Hz", "Ch1Equalizer1kHz", "Ch1Equalizer4kHz", "Ch1Equalizer12kHz" },
            ["ch1-output-setting"] = new[] { "Ch1MicGain", "Ch1MicMute" },
            ["status-led-control"] = new[] { "StatusLedEnable" },
            ["ch1-calibration"] = new[] { "Ch1CalibrationResult", "Ch1CalibrationMode", "Ch1CalibrationTestSignal" },
            ["update"] = new[] { "UpdateState" },
            ["application"] = new[] { "CurrentApp" },
            ["text-api"] = new[] { "TextApiEnable" },
            ["main"] = new[] { "RebootTimerEnable", "RebootTimer" },
        };

        private static readonly Func<string, bool> OnOff = v => v == "on" || v == "off";
        private static readonly Func<string, bool> Level = v => v == "low" || v == "middle" || v == "high";
        private static readonly Func<string, bool> Db = v => int.TryParse(v, out int n) && n >= -96 && n <= 96 && n.ToString() == v;
        private static readonly Func<string, bool> Text = v => v.Length <= 64 && !Regex.IsMatch(v, @"\p{Cc}");

        /// <summary>The keys a Set may change, with the values the device takes.</summary>
        private static readonly Dictionary<string, Func<string, bool>> Settable = new Dictionary<string, Func<string, bool>>
        {
            ["MicName"] = Text, ["MicDescription"] = Text, ["MicPath1"] = Text, ["MicPath2"] = Text, ["MicPath3"] = Text,
            ["MicActive"] = OnOff, ["Ch1MicMute"] = OnOff, ["StatusLedEnable"] = OnOff, ["Ch1NoiseGateEnable"] = OnOff,
            ["TextApiEnable"] = OnOff, ["RebootTimerEnable"] = OnOff, ["Ch1CalibrationMode"] = OnOff, ["Ch1CalibrationTestSignal"] = OnOff,
            ["Ch1NoiseCanceller"] = Level, ["Ch1FeedbackReducer"] = Level, ["Ch1NoiseGate"] = Level,
            ["Ch1CaptureRange"] = v => v == "wide" || v == "standard" || v == "narrow",
            ["Ch1AutoLimiter"] = v => v == "lv0" || v == "lv1" || v == "lv2",
            ["Ch1MicGain"] = Db, ["Ch1Equalizer60Hz"] = Db, ["Ch1Equalizer250Hz"] = Db, ["Ch1Equalizer1kHz"] = Db,
            ["Ch1Equalizer4kHz"] = Db, ["Ch1Equalizer12kHz"] = Db,
            ["RebootTimer"] = v => int.TryParse(v, out int h) && h >= 0 && h <= 23 && h.ToString() == v,
        };

        private readonly DeviceHost _host;
        private readonly object _state = new object();
        private int _calibrationRun;
        private bool _updating;

        public int Number { get; }
        /// <summary>Discovery form, e.g. 00-11-22-AA-BB-01 (the network group gives it with ':').</summary>
        public string Mac { get; }
        public string Ip { get; private set; }
        public string Mask { get; private set; } = "255.255.255.0";
        public string Gateway { get; private set; } = "127.0.0.1";
        /// <summary>The NAME item of discovery (the program shows it as the model name).</summary>
        public string Name { get; set; }
        public string User { get; set; } = "admin";
        public string Password { get; set; } = "Admin_1234";
        /// <summary>Every parameter by its name; a test may read or change any of them.</summary>
        public ConcurrentDictionary<string, string> Values { get; } = new ConcurrentDictionary<string, string>();
        public string UploadedFileName { get; private set; }
        public byte[] UploadedFile { get; private set; }

        internal Device(DeviceHost host, int number, string ip)
        {
            _host = host;
            Number = number;
            Ip = ip;
            Mac = $"00-11-22-AA-BB-{number:X2}";
            Name = "MIC-A100";
            var v = Values;
            v["MacAddress"] = Mac.Replace('-', ':'); v["Serial"] = $"S{number:D7}"; v["ModelName"] = Name; v["SoftVersion"] = "1.00";
            v["MicName"] = $"MIC-{number:D2}"; v["MicDescription"] = ""; v["MicPath1"] = "Office"; v["MicPath2"] = $"Room{number:D2}"; v["MicPath3"] = "";
            v["AudioDeviceName"] = $"MIC-{number:D2} Audio"; v["MicActive"] = "on"; v["Ch1MicGain"] = "0"; v["Ch1MicMute"] = "off"; v["StatusLedEnable"] = "on";
            v["Ch1AutoLimiter"] = "lv0"; v["Ch1CaptureRange"] = "standard"; v["Ch1NoiseCanceller"] = "middle"; v["Ch1FeedbackReducer"] = "middle";
            v["Ch1NoiseGateEnable"] = "off"; v["Ch1NoiseGate"] = "middle";
            foreach (string band in new[] { "60Hz", "250Hz", "1kHz", "4kHz", "12kHz" }) v["Ch1Equalizer" + band] = "0";
            v["Ch1CalibrationResult"] = "score3"; v["Ch1CalibrationMode"] = "off"; v["Ch1CalibrationTestSignal"] = "off"; v["UpdateState"] = "idle";
            v["CurrentApp"] = "app,normal"; v["TextApiEnable"] = "off"; v["RebootTimerEnable"] = "off"; v["RebootTimer"] = "0";
            UpdateOutputLevel();
        }

        /// <summary>The group's values, or null for an unknown group.</summary>
        public Dictionary<string, string> Inquire(string group)
        {
            if (!Groups.TryGetValue(group, out string[] keys)) return null;
            var d = new Dictionary<string, string>();
            foreach (string k in keys) d[k] = Values.TryGetValue(k, out string val) ? val : "";
            return d;
        }

        /// <summary>Applies a command; returns 200 or 400, and what to do once the reply is sent.</summary>
        public int Command(string name, string value, out Action after)
        {
            after = null;
            lock (_state)
            {
                switch (name)
                {
                    case "StatusLedFlash": return value == "on" ? 200 : 400;
                    case "AppConfigSetup": return value.StartsWith("save,") ? 200 : 400;
                    case "System":
                        if (value != "reboot") return 400;
                        after = () => GoDown(_host.Options.RebootMs, null);
                        return 200;
                    case "Ch1CalibrationStart":
                        if (value != "on") return 400;
                        Values["Ch1CalibrationResult"] = "busy";
                        int run = ++_calibrationRun;
                        Later(_host.Options.CalibrationMs, () => { if (run == _calibrationRun) Values["Ch1CalibrationResult"] = "score" + Score(); });
                        return 200;
                    case "Update":
                        if (value != "on" || UploadedFile == null || _updating) return 400;
                        StartUpdate();
                        return 200;
                }
                if (!Settable.TryGetValue(name, out var takes) || !takes(value)) return 400;
                Values[name] = value;
                UpdateOutputLevel();
                return 200;
            }
        }

        /// <summary>Stores an uploaded firmware file for a later Update=on.</summary>
        public void Store(string fileName, byte[] content) { lock (_state) { UploadedFileName = fileName; UploadedFile = content; } }

        /// <summary>The level meter follows the state: silent when inactive or muted, else the gain.</summary>
        private void UpdateOutputLevel()
        {
            int gain = int.TryParse(Values["Ch1MicGain"], out int g) ? g : 0;
            bool silent = Values["MicActive"] != "on" || Values["Ch1MicMute"] == "on";
            Values["Ch1OutputLevel"] = silent ? "-96" : Math.Clamp(-40 + gain, -96, 0).ToString();
        }

        /// <summary>score1..score5 from the settings: a muted or inactive mic scores 1; stronger noise
        /// and feedback suppression and a narrower range score higher; a gain far from -12 lower.</summary>
        public int Score()
        {
            if (Values["MicActive"] != "on" || Values["Ch1MicMute"] == "on") return 1;
            int Step(string key, string up, string down) => Values[key] == up ? 1 : Values[key] == down ? -1 : 0;
            int s = 3 + Step("Ch1NoiseCanceller", "high", "low") + Step("Ch1FeedbackReducer", "high", "low")
                + Step("Ch1CaptureRange", "narrow", "wide");
            int gain = int.TryParse(Values["Ch1MicGain"], out int g) ? g : 0;
            return Math.Clamp(s - Math.Abs(gain + 12) / 12, 1, 5);
        }

        private void StartUpdate()
        {
            _updating = true;
            string fileName = UploadedFileName;
            byte[] file = UploadedFile;
            var o = _host.Options;
            void Finish(string state) { Values["UpdateState"] = state; UploadedFile = null; _updating = false; }
            Later(o.UpdateIdleMs, () =>
            {
                Values["UpdateState"] = "busy";
                // An empty file fails (UpdateState error); any other installs after the device was away.
                Later(o.UpdateBusyMs, () =>
                {
                    if (file.Length == 0) Finish("error");
                    else GoDown(o.UpdateMs, () => { Values["SoftVersion"] = VersionOf(fileName, file); Finish("idle"); });
                });
            });
        }

        /// <summary>A version like 1.23 in the file name, else in the file's first bytes, else one made from its bytes.</summary>
        public static string VersionOf(string fileName, byte[] file)
        {
            var m = Regex.Match(fileName ?? "", @"\d+\.\d+(\.\d+)?");
            if (!m.Success) m = Regex.Match(Encoding.ASCII.GetString(file, 0, Math.Min(file.Length, 256)), @"\d+\.\d+(\.\d+)?");
            if (m.Success) return m.Value;
            int sum = 0;
            foreach (byte b in file) sum = (sum + b) % 100;
            return "2." + sum.ToString("D2");
        }

        /// <summary>Runs an action under the state lock after a delay, unless the host stops first.</summary>
        private void Later(int ms, Action action)
        {
            Task.Delay(ms, _host.Token).ContinueWith(t =>
            {
                if (t.IsCanceled) return;
                try { lock (_state) action(); }
                catch (Exception e) { _host.Log($"{Mac}: {e.Message}"); }
            });
        }

        /// <summary>Stops answering HTTP (and discovery) for a while, then comes back.</summary>
        private void GoDown(int ms, Action onBack)
        {
            StopListening();
            _host.Log($"{Mac} down for {ms} ms");
            Later(ms, () => { onBack?.Invoke(); StartListening(); });
        }

        /// <summary>The UDP setting: false (NAK) for an address it refuses or cannot listen on.</summary>
        internal bool ApplyNetwork(string ip, string mask, string gateway, string name)
        {
            lock (_state)
            {
                if (!TryIPv4(ip, out uint a) || !TryIPv4(mask, out uint m) || !TryIPv4(gateway, out _)) return false;
                uint hostMask = ~m;
                if (m == 0 || (hostMask & (hostMask + 1)) != 0) return false;
                if (a >> 24 != 127 || (a & hostMask) == 0 || (a & hostMask) == hostMask) return false;
                if (_host.IsIpTaken(ip, this)) return false;
                if (ip != Ip)
                {
                    string old = Ip;
                    StopListening();
                    Ip = ip;
                    if (!StartListening()) { Ip = old; StartListening(); return false; }
                }
                Mask = mask;
                Gateway = gateway;
                if (!string.IsNullOrEmpty(name)) Name = name;
                return true;
            }
        }

        private static bool TryIPv4(string s, out uint value)
        {
            value = 0;
            if (s == null || s.Split('.').Length != 4 || !IPAddress.TryParse(s, out var ip)) return false;
            byte[] b = ip.GetAddressBytes();
            if (b.Length != 4) return false;
            value = (uint)(b[0] << 24 | b[1] << 16 | b[2] << 8 | b[3]);
            return true;
        }
    }
}
