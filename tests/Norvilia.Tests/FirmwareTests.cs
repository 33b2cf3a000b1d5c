using System;
using System.Collections.Generic;
using System.IO;
using Norvilia.Models;
using Xunit;

namespace Norvilia.Tests
{
    public class FirmwareTests
    {
        /// <summary>
        /// A device on the Firmware page, selected, whose busy and away phases outlast the 1 s poll
        /// interval so that the polls see each of them.
        /// </summary>
        private static FirmwareInfo Open(Registered env)
        {
            env.Host.Options.UpdateBusyMs = 2000;
            env.Host.Options.UpdateMs = 2000;
            env.Open(GroupSelectModel.PageType.KPage_Firmware);
            var row = env.Get<FirmwareModel>().FirmwareData()[0];
            // Before the update the row must show the device as idle.
            Assert.Equal(FirmwareInfo.UpdateStateType.KState_Idle, row.StateType.Value);
            row.IsSelected.Value = true;
            return row;
        }

        /// <summary>
        /// The steps in the order AsFirmRightBlockViewModel chains them from Apply, up to the
        /// restart of the page's polling when the update polling ends.
        /// </summary>
        private static void Apply(Devices env, string file)
        {
            env.Get<GroupSelectModel>().GetPath(out _, out string one, out string two, out string three);
            var polling = env.Get<FirmwarePollingModel>();
            polling.FinishPolling();
            var multipart = env.Get<FirmwareExecMultipartModel>();
            multipart.Exec(one, two, three, file, null);
            Devices.WaitFor(() => multipart.IsFinishExecMultipart.Value);
            var setUpdate = env.Get<FirmwareExecSetUpdateModel>();
            setUpdate.Exec(one, two, three, null);
            Devices.WaitFor(() => setUpdate.IsFinishExecSetUpdate.Value);
            bool done = false;
            // The end callback restarts the page's polling and sets done; the test allows 30 s for
            // the whole update.
            env.Get<FirmwareExecPollingModel>().StartPolling(one, two, three, () => { polling.StartPolling(one, two, three); done = true; });
            Devices.WaitFor(() => done, 30000);
        }

        [Fact]
        public void UpdateFollowsTheDeviceThroughBusyAndRestartToSuccess()
        {
            using (var env = new Registered(1))
            {
                var row = Open(env);
                var seen = new List<FirmwareInfo.UpdateStateType>();
                // Records each state the row passes through, for the order check below.
                row.StateType.Subscribe(s => seen.Add(s));
                string file = Path.Combine(env.Root, "fw-1.23.img");
                File.WriteAllBytes(file, new byte[] { 1, 2, 3 });

                Apply(env, file);

                Assert.Equal("fw-1.23.img", env[0].UploadedFileName);
                // Busy while updating, no reply while restarting, then idle again.
                Assert.Equal(new[] { FirmwareInfo.UpdateStateType.KState_Busy, FirmwareInfo.UpdateStateType.KState_NoReply, FirmwareInfo.UpdateStateType.KState_Idle }, seen);
                Assert.Equal(FirmwareInfo.StateTypeInternal.KIntState_DstIdle, row.SrcIntStateType.Value);
                Devices.WaitFor(() => row.Status.Value == "Success");
                // The expected version is the number in the image's file name.
                Assert.Equal("1.23", row.Version.Value);
            }
        }

        [Fact]
        public void ADeviceThatAnswersErrorEndsFailed()
        {
            using (var env = new Registered(1))
            {
                var row = Open(env);
                // The stand-in refuses an empty image: busy, then UpdateState error.
                string file = Path.Combine(env.Root, "empty.img");
                File.WriteAllBytes(file, new byte[0]);

                Apply(env, file);

                // Both the row's visible state and its internal state are expected to be left on
                // error.
                Assert.Equal(FirmwareInfo.UpdateStateType.KState_Error, row.StateType.Value);
                Assert.Equal(FirmwareInfo.StateTypeInternal.KIntState_DstError, row.SrcIntStateType.Value);
                Devices.WaitFor(() => row.Status.Value == "Failed");
            }
        }
    }
}
