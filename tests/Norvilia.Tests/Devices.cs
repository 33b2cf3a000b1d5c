using System;
using System.Diagnostics;
using System.Threading;
using Norvilia.DeviceStub;

namespace Norvilia.Tests
{
    /// <summary>
    /// A TestEnv with the device stand-in running on this machine (HTTP on 127.0.0.2.., UDP on
    /// 127.0.0.1:42380, which NORVILIA_RMIP_ADDRESS points discovery at), with short durations.
    /// </summary>
    public class Devices : TestEnv
    {
        public readonly DeviceHost Host;

        public Devices(int count)
        {
            Environment.SetEnvironmentVariable("NORVILIA_RMIP_ADDRESS", "127.0.0.1");
            Host = new DeviceHost(new DeviceOptions { Count = count, CalibrationMs = 300, UpdateIdleMs = 100, UpdateBusyMs = 300, UpdateMs = 800, RebootMs = 800 });
            Host.Start();
        }

        public Device this[int i] => Host.Devices[i];

        /// <summary>Waits up to ten seconds for a condition that callbacks on worker threads make true.</summary>
        public static void WaitFor(Func<bool> condition, int ms = 10000)
        {
            var sw = Stopwatch.StartNew();
            while (!condition())
            {
                if (sw.ElapsedMilliseconds > ms) throw new TimeoutException();
                Thread.Sleep(20);
            }
        }

        public override void Dispose()
        {
            Host.Dispose();
            base.Dispose();
        }
    }
}
