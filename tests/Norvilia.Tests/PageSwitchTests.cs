using System.Threading;
using Norvilia.Models;
using Norvilia.Services;
using Xunit;

namespace Norvilia.Tests
{
    public class PageSwitchTests
    {
        /// <summary>
        /// SelectedTree opens the current page once its list is built from the node and its
        /// devices answered, and a switch to another page first stops the old page's polling.
        /// </summary>
        [Fact]
        public void MonitorOpensAfterItsDevicesAnsweredAndAPageSwitchStopsItsPolling()
        {
            using (var env = new Devices(1))
            {
                ImportExportTests.ConfigureDevices(env, 1);
                ImportExportTests.SelectFirstNode(env);
                var select = env.Get<GroupSelectModel>();
                var rows = env.Get<MonitorModel>().MonitorData();

                select.CurrentPage = GroupSelectModel.PageType.KPage_Monitor;
                MonitorInfo rowAtOpen = null;
                var opened = false;
                select.SelectedTree(() => { rowAtOpen = rows[0]; opened = true; });
                Devices.WaitFor(() => opened);
                Assert.Equal("MIC-01", rowAtOpen.Name.Name.Value);
                Assert.True(rowAtOpen.IsEnabled.Value);
                Assert.Equal("G", rowAtOpen.Name.Signal.Value);

                env[0].Values["Ch1MicMute"] = "on";
                Devices.WaitFor(() => rows[0].Name.Signal.Value == "Y");

                select.CurrentPage = GroupSelectModel.PageType.KPage_Import;
                var importOpened = false;
                select.SelectedTree(() => importOpened = true);
                Assert.True(importOpened);
                env[0].Values["Ch1MicMute"] = "off";
                Thread.Sleep(2500);
                Assert.Equal("Y", rows[0].Name.Signal.Value);
            }
        }

        /// <summary>A page that stops its polling and starts it again at once ends the earlier loop, which runs its finish action.</summary>
        [Fact]
        public void PollingStartedRightAfterAStopEndsTheEarlierLoop()
        {
            var finished = 0;
            var polling = new AsPollingManager(200, _ => { }, () => Interlocked.Increment(ref finished));
            polling.Start();
            polling.Finish();
            polling.Start();
            Devices.WaitFor(() => finished == 1, 2000);
            polling.Finish();
            Devices.WaitFor(() => finished == 2, 2000);
        }
    }
}
