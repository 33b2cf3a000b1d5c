/*
 * Exercises the monitor page's models against simulated devices registered in the config. The
 * tests cover the rows MonitorData holds after env.Open, the mute and LED setters, polling
 * shutdown on a broken config, and stored credentials the device refuses. Setters report their
 * answer through a callback, so each test blocks on an event with a 5-second limit rather than on
 * the call itself.
 */
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Norvilia.Models;
using Xunit;

namespace Norvilia.Tests
{
    public class MonitorTests
    {
        [Fact]
        public void MonitorRowShowsLevelGainMuteAndLed()
        {
            using (var env = new Registered(2))
            {
                // The values differ per device, so each assertion below can be tied to one
                // setting.
                env[0].Values["Ch1OutputLevel"] = "-48";
                env[0].Values["Ch1MicGain"] = "6";
                env[1].Values["Ch1MicMute"] = "on";
                env[1].Values["StatusLedEnable"] = "off";
                env.Open(GroupSelectModel.PageType.KPage_Monitor);

                var rows = env.Get<MonitorModel>().MonitorData();
                // A reported output level of "-48" appears on the row as 0.5.
                Assert.Equal(0.5, rows[0].OutputLevel.Value);
                // Device 1 has no gain set here and shows 0. Its mute "on" and LED "off" come out
                // as true and false.
                Assert.Equal(new[] { 6, 0 }, rows.Select(r => r.MicGain.Value));
                Assert.Equal(new[] { false, true }, rows.Select(r => r.Mute.Value));
                Assert.Equal(new[] { true, false }, rows.Select(r => r.Led.Value));
                // The muted device's signal shows "Y", the other one "G".
                Assert.Equal(new[] { "G", "Y" }, rows.Select(r => r.Name.Signal.Value));
            }
        }

        [Fact]
        public void MuteAndLedChangeTheDevice()
        {
            using (var env = new Registered(2))
            {
                // The count of two is released once each setter's callback has fired.
                var answered = new CountdownEvent(2);

                env.Get<MonitorSetMuteModel>().Mute(env[0].Ip, "admin", "Admin_1234", true, () => answered.Signal());
                env.Get<MonitorLedModel>().LedEnable(env[1].Ip, "admin", "Admin_1234", false, () => answered.Signal());

                Assert.True(answered.Wait(5000));
                // The device values change only when the device accepted the set.
                Assert.Equal("on", env[0].Values["Ch1MicMute"]);
                Assert.Equal("off", env[1].Values["StatusLedEnable"]);
            }
        }

        /// <summary>Polling started while the config cannot be read skips its rounds, so stopping it still returns.</summary>
        [Fact]
        public void PollingStartedOnAnUnreadableConfigStillStops()
        {
            using (var env = new Registered(1))
            {
                // The list is generated while the config is still readable, and only then is the
                // file broken.
                env.Get<MonitorGenListModel>().GenList("Office", "Room01", "");
                File.WriteAllText(env.ConfigPath, "{ not json");
                // A separate polling model is built on the environment's own models, so stopping
                // it affects only this test.
                var polling = new MonitorPollingModel(env.Get<MonitorModel>(), env.Get<CommonJsonModel>(), env.Get<CommonPasswordModel>());
                polling.StartPolling("Office", "Room01", "");
                // The pause lets polling rounds run against the unreadable file before the stop.
                Thread.Sleep(500);
                // FinishPolling runs on a task, so a hang fails the assertion after 5 seconds
                // instead of blocking the test run.
                Assert.True(Task.Run(() => polling.FinishPolling()).Wait(5000));
            }
        }

        /// <summary>Inquiries carry no check of the stored login, so the row shows as usual; a set with it is refused and the device stays as it was.</summary>
        [Fact]
        public void WrongStoredCredentialsShowTheRowButTheMuteIsRefused()
        {
            using (var env = new Registered(2, "Admin_1234", "Wrong_999"))
            {
                env.Open(GroupSelectModel.PageType.KPage_Monitor);
                var rows = env.Get<MonitorModel>().MonitorData();
                // Both rows show "G", including device 1, whose stored password is the wrong one.
                Assert.Equal(new[] { "G", "G" }, rows.Select(r => r.Name.Signal.Value));
                Assert.True(rows[1].IsEnabled.Value);

                var answered = new ManualResetEventSlim();
                // The refused set still calls its callback, so the wait returns.
                env.Get<MonitorSetMuteModel>().Mute(env[1].Ip, "admin", "Wrong_999", true, answered.Set);

                Assert.True(answered.Wait(5000));
                // The refused set leaves device 1 unmuted.
                Assert.Equal("off", env[1].Values["Ch1MicMute"]);
            }
        }
    }
}
