using System;
using Norvilia.Models;
using Reactive.Bindings;
using Xunit;

namespace Norvilia.Tests
{
    public class CalibrationTests
    {
        /// <summary>Runs a step and waits for its flag, then clears it as the view model's On… command does.</summary>
        private static void Step(Action exec, ReactiveProperty<bool> finished)
        {
            exec();
            // Allows up to 30 s per step instead of WaitFor's default 10 s; if the flag is still
            // false by then, WaitFor throws TimeoutException and the test fails.
            Devices.WaitFor(() => finished.Value, 30000);
            // Clearing the flag means a later wait on the same flag needs a new completion and
            // cannot pass on the old true.
            finished.Value = false;
        }

        /// <summary>The steps in the order AsCalBottomBlockFirstViewModel chains them from the Calibration button.</summary>
        private static void Calibrate(Registered env, Action beforeSeq = null)
        {
            // The steps take the path of the node that Registered selected; asserting here makes a
            // missing selection fail at this point, not in a later step.
            env.Get<GroupSelectModel>().GetPath(out bool selected, out string one, out string two, out string three);
            Assert.True(selected);
            env.Get<CalibrationFirstPollingModel>().FinishPolling();
            var inq = env.Get<CalibrationExecCgiInqModel>();
            Step(() => inq.Exec(one, two, three), inq.IsSuccessExecCgiInq);
            var signalOff = env.Get<CalibrationExecSignalOffModel>();
            Step(() => signalOff.Exec(one, two, three), signalOff.IsFinishExecSignalOff);
            var allMute = env.Get<CalibrationExecAllMuteModel>();
            Step(() => allMute.Exec(one, two, three), allMute.IsFinishExecAllMute);
            var setGain = env.Get<CalibrationExecSetGainModel>();
            Step(() => setGain.Exec(one, two, three), setGain.IsFinishExecSetGain);
            // Runs between set gain and the sequence, so a test can change a device after the
            // earlier steps have already succeeded on it.
            beforeSeq?.Invoke();
            var seq = env.Get<CalibrationExecSeqModel>();
            Step(() => seq.Exec(one, two, three), seq.IsFinishExecSeq);
            var allUnmute = env.Get<CalibrationExecAllUnmuteModel>();
            Step(() => allUnmute.Exec(one, two, three), allUnmute.IsFinishExecAllUnmute);
        }

        [Fact]
        public void CalibrationBringsTheDeviceToItsScoreAndLeavesItUnmuted()
        {
            using (var env = new Registered(1))
            {
                // The stand-in scores 4 with a strong noise canceller once the gain is -12.
                env[0].Values["Ch1NoiseCanceller"] = "high";
                // Open sets the page and waits for the tree callback, which fills the first page's
                // list read on the next line.
                env.Open(GroupSelectModel.PageType.KPage_CalibrationFirst);
                var row = env.Get<CalibrationListFirstModel>().CalibrationListFirstData()[0];
                Assert.True(row.IsEnabled.Value);
                // Selects the row as a user would tick it, so the steps include this device.
                row.IsSelected.Value = true;

                Calibrate(env);

                Assert.True(row.IsSuccessExecSeq.Value);
                Assert.Equal("Good (4)", row.ResultForPageTwo.Value);
                // The gain the device holds afterwards is the -12 that gives this score.
                Assert.Equal("-12", env[0].Values["Ch1MicGain"]);
                // Both must be back to "off": unmute clears the mute, and the device leaves
                // calibration mode.
                Assert.Equal("off", env[0].Values["Ch1MicMute"]);
                Assert.Equal("off", env[0].Values["Ch1CalibrationMode"]);
            }
        }

        [Fact]
        public void ADeviceThatDoesNotAnswerStopsTheSequenceAndPollingRestarts()
        {
            using (var env = new Registered(1))
            {
                env.Open(GroupSelectModel.PageType.KPage_CalibrationFirst);
                var row = env.Get<CalibrationListFirstModel>().CalibrationListFirstData()[0];
                row.IsSelected.Value = true;
                // The processing overlay is set visible so the test can check that the failed step
                // hides it again.
                env.Get<MainPageProcessingModel>().IsVisibleProcessing.Value = true;
                env.Get<GroupSelectModel>().GetPath(out _, out string one, out string two, out string three);
                env.Get<CalibrationFirstPollingModel>().FinishPolling();
                env.Host.Stop();

                var inq = env.Get<CalibrationExecCgiInqModel>();
                inq.Exec(one, two, three);

                // A failed inquiry is expected to raise the restart-polling request instead of its
                // success flag, so the test waits for that request.
                Devices.WaitFor(() => env.Get<CalibrationExecRestartPollingModel>().RequestRestartPolling.Value);
                Assert.False(inq.IsSuccessExecCgiInq.Value);
                Assert.False(env.Get<MainPageProcessingModel>().IsVisibleProcessing.Value);
                Assert.Equal("IP address is not accessible.", row.Status.Value);
                Assert.Equal("Failed", row.ResultForPageTwo.Value);
            }
        }

        [Fact]
        public void ADeviceWhoseCalibrationCannotStartFailsInsteadOfShowingAnOldScore()
        {
            using (var env = new Registered(2))
            {
                env.Open(GroupSelectModel.PageType.KPage_CalibrationFirst);
                var rows = env.Get<CalibrationListFirstModel>().CalibrationListFirstData();
                rows[0].IsSelected.Value = true;
                rows[1].IsSelected.Value = true;

                // The second device refuses the sequence's start after the first has calibrated.
                Calibrate(env, () => env[1].Password = "Changed_1");

                // With default values the first device scores 3; the first test reaches 4 only
                // after setting a strong noise canceller.
                Assert.Equal("Average (3)", rows[0].ResultForPageTwo.Value);
                Assert.Equal("Failed", rows[1].ResultForPageTwo.Value);
                Assert.Equal("Error response", rows[1].Status.Value);
            }
        }

        [Fact]
        public void SecondPageListsTheSelectedDeviceAndSetsAFineTunedGain()
        {
            using (var env = new Registered(1))
            {
                env[0].Values["Ch1MicGain"] = "-12";
                env.Open(GroupSelectModel.PageType.KPage_CalibrationFirst);
                env.Get<CalibrationListFirstModel>().CalibrationListFirstData()[0].IsSelected.Value = true;
                env.Open(GroupSelectModel.PageType.KPage_CalibrationSecond);
                // Only the device selected on the first page is expected on the second page, so
                // the list has exactly one row.
                var row = Assert.Single(env.Get<CalibrationListSecondModel>().CalibrationListSecondData());
                Assert.Equal(-12, row.GainSetting.Value);

                // Sends the current gain plus 3, giving -12 + 3 = -9, with the stored device
                // password.
                env.Get<CalibrationSecondGainModel>().SetGain(row.Name.IpAddress.Value, env.Get<CommonPasswordModel>().Username(), env[0].Password, row.GainSetting.Value + 3);

                Devices.WaitFor(() => env[0].Values["Ch1MicGain"] == "-9");
            }
        }
    }
}
