// A plain stand-in for the networked microphone, used for tests and tries on this machine.
// Written from the program's callers and DEVICE.md. This is its command line.
using System;
using System.IO;
using System.Threading;

namespace Norvilia.DeviceStub
{
    internal static class Program
    {
        private const string Usage = "usage: dotnet run --project stubs/Device -- [--count N] [--first-ip 127.0.0.2] [--calibration-ms MS]\n"
            + "  [--update-ms MS] [--update-busy-ms MS] [--reboot-ms MS] [--http-port 80] [--udp-port 42380]\n"
            + "Runs until Ctrl+C or until standard input closes (a /dev/null standard input is not watched).";

        private static int Main(string[] args)
        {
            var o = new DeviceOptions { Log = line => Console.WriteLine($"{DateTime.Now:HH:mm:ss.fff} {line}") };
            try
            {
                for (int i = 0; i < args.Length; i++)
                {
                    string a = args[i];
                    if (a == "-h" || a == "--help") { Console.WriteLine(Usage); return 0; }
                    string v = i + 1 < args.Length ? args[++i] : throw new ArgumentException("missing value for " + a);
                    switch (a)
                    {
                        case "--count": o.Count = int.Parse(v); break;
                        case "--first-ip": o.FirstIp = v; break;
                        case "--calibration-ms": o.CalibrationMs = int.Parse(v); break;
                        case "--update-ms": o.UpdateMs = int.Parse(v); break;
                        case "--update-busy-ms": o.UpdateBusyMs = int.Parse(v); break;
                        case "--reboot-ms": o.RebootMs = int.Parse(v); break;
                        case "--http-port": o.HttpPort = int.Parse(v); break;
                        case "--udp-port": o.UdpPort = int.Parse(v); break;
                        default: throw new ArgumentException("unknown option " + a);
                    }
                }
            }
            catch (Exception e) when (e is ArgumentException || e is FormatException)
            {
                Console.Error.WriteLine(e.Message + "\n" + Usage);
                return 2;
            }

            using var host = new DeviceHost(o);
            host.Start();
            foreach (var d in host.Devices)
                Console.WriteLine($"{d.Name} MAC {d.Mac} IP {d.Ip} serial {d.Values["Serial"]} login {d.User} / {d.Password}");

            var done = new ManualResetEventSlim();
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; done.Set(); };
            if (!StdinIsDevNull())
            {
                new Thread(() =>
                {
                    try { while (Console.In.ReadLine() != null) { } } catch (IOException) { }
                    done.Set();
                }) { IsBackground = true }.Start();
            }
            done.Wait();
            Console.WriteLine("stopping");
            return 0;
        }

        private static bool StdinIsDevNull()
        {
            try { return new FileInfo("/proc/self/fd/0").LinkTarget == "/dev/null"; }
            catch (Exception) { return false; }
        }
    }
}
