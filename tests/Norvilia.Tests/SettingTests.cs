/*
 * Tests the name, audio and system setting pages against registered simulated devices. Each test
 * sets device values, opens a page so that its rows are built, edits rows, then runs the page's
 * exec models and checks the device values and each row's Status. Because all models are container
 * singletons, the rows returned by a list model are the same objects that the exec models read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Norvilia.Models;
using Norvilia.Services;
using Xunit;

namespace Norvilia.Tests
{
    public class SettingTests
    {
        [Fact]
        public void NameRowsComeFromTheDevicesAndPollingKeepsThemFresh()
        {
            using (var env = new Registered(2))
            {
                // The value is changed before Open, because the rows are read from the devices
                // when the page opens.
                env[1].Values["MicPath1"] = "Hall";
                env.Open(GroupSelectModel.PageType.KPage_SettingName);

                var rows = env.Get<SettingListNameModel>().SettingListNameData();
                Assert.Equal(new[] { "MIC-01", "MIC-02" }, rows.Select(r => r.NameInput.Value));
                Assert.Equal(new[] { "G", "D" }, rows.Select(r => r.Name.Signal.Value));
                Assert.Equal(new[] { true, false }, rows.Select(r => r.IsEnabled.Value));
                Assert.Equal(new[] { "MIC-01", "MIC-02" }, env.Get<CommonJsonModel>().ReadConfigFile().Search.Select(s => s.Name));

                // The value changes only after the rows exist, so the signal can turn "R" only
                // through later polling.
                env[0].Values["MicActive"] = "off";
                Devices.WaitFor(() => rows[0].Name.Signal.Value == "R");
            }
        }

        [Fact]
        public void NameSaveSetsTheEditedRowOnTheDeviceAndSkipsAnInvalidRow()
        {
            using (var env = new Registered(2))
            {
                env.Open(GroupSelectModel.PageType.KPage_SettingName);
                var rows = env.Get<SettingListNameModel>().SettingListNameData();
                rows[0].NameInput.Value = "Lobby-1";
                rows[0].PathTwo.Value = "Room09";
                // "ab" is expected to be refused as "Invalid entry", so the second device keeps
                // "MIC-02" while the first row is still saved.
                rows[1].NameInput.Value = "ab";

                // The steps run in the order Init, SetList, Finish, and the finish flag is checked
                // only after all three.
                env.Get<SettingNameExecInit>().Exec();
                var set = env.Get<SettingNameExecCgiSet>();
                set.SetList("Office", "Room01", "");
                env.Get<SettingNameExecFinish>().Exec();

                Assert.True(set.IsFinishExecCgiSet.Value);
                Assert.Equal("Lobby-1", env[0].Values["MicName"]);
                Assert.Equal("Room09", env[0].Values["MicPath2"]);
                Assert.Equal("MIC-02", env[1].Values["MicName"]);
                Assert.Equal(new[] { "", "Invalid entry" }, rows.Select(r => r.Status.Value));
            }
        }

        [Fact]
        public void NameDeleteRemovesTheMarkedRowFromTheConfigOnly()
        {
            using (var env = new Registered(2))
            {
                env.Open(GroupSelectModel.PageType.KPage_SettingName);
                var rows = env.Get<SettingListNameModel>().SettingListNameData();
                var button = env.Get<SettingNameDelButtonEnableModel>();
                // Marking a row has no effect on the button until SetEnableDeleteButton recomputes
                // it.
                rows[0].Delete.Value = true;
                button.SetEnableDeleteButton();
                Assert.True(button.IsEnableButton.Value);

                env.Get<SettingNameExecDelete>().DeleteMic("Office", "Room01", "");

                Assert.Equal(new[] { env[1].Mac }, env.Get<CommonJsonModel>().ReadConfigFile().Search.Select(s => s.MacAddress));
                // The deleted device keeps its name, which shows that DeleteMic touches the config
                // and not the device.
                Assert.Equal("MIC-01", env[0].Values["MicName"]);
            }
        }

        [Fact]
        public void AudioRowsComeFromTheDevicesAndGainAndEqualizerGoOutAtOnce()
        {
            using (var env = new Registered(2))
            {
                env[0].Values["Ch1CaptureRange"] = "wide";
                env[0].Values["Ch1NoiseGateEnable"] = "on";
                env[0].Values["Ch1Equalizer4kHz"] = "-3";
                env.Open(GroupSelectModel.PageType.KPage_SettingAudio);
                var rows = env.Get<SettingListAudioModel>().SettingListAudioData();
                // In the expected indexes, "wide" reads as capture index 0 against 1 for the
                // untouched device, and the noise gate "on" reads as 1 against 3.
                Assert.Equal(new[] { 0, 1 }, rows.Select(r => r.CaptureRangeIndex.Value));
                Assert.Equal(new[] { 1, 3 }, rows.Select(r => r.NoiseGateIndex.Value));
                Assert.Equal(new[] { -3, 0 }, rows.Select(r => r.Equalizer4k.Value));

                // Gain and equalizer are sent straight to a single device by IP with no save step,
                // so the test polls until both values arrive.
                env.Get<SettingAudioGainModel>().SetGain(env[0].Ip, "admin", "Admin_1234", -6);
                env.Get<SettingAudioEqualizer250HzModel>().SetEqualizer(env[1].Ip, "admin", "Admin_1234", 4);

                Devices.WaitFor(() => env[0].Values["Ch1MicGain"] == "-6" && env[1].Values["Ch1Equalizer250Hz"] == "4");
            }
        }

        [Fact]
        public void AudioSaveSendsTheDspChoicesThenSavesOnlyWhereTheyWereTaken()
        {
            using (var env = new Registered(2))
            {
                env.Open(GroupSelectModel.PageType.KPage_SettingAudio);
                var rows = env.Get<SettingListAudioModel>().SettingListAudioData();
                rows[0].CaptureRangeIndex.Value = 0;
                rows[0].NoiseReductionIndex.Value = 0;
                rows[0].FeedbackReducerIndex.Value = 2;
                rows[0].NoiseGateIndex.Value = 0;
                // The second device's password is changed, and that device's row is then expected
                // to fail both steps.
                env[1].Password = "Changed_1";

                var first = env.Get<SettingAudioExecCgiSetFirst>();
                first.SetList("Office", "Room01", "");
                Assert.True(first.IsFinishExecCgiSet.Value);
                // Worked example: capture 0, noise reduction 0, feedback 2 and noise gate 0 give
                // "wide", "high", "low", and noise gate 0 sets both the enable "on" and the level
                // "high".
                Assert.Equal(new[] { "wide", "high", "low", "on", "high" },
                    new[] { "Ch1CaptureRange", "Ch1NoiseCanceller", "Ch1FeedbackReducer", "Ch1NoiseGateEnable", "Ch1NoiseGate" }.Select(k => env[0].Values[k]));
                Assert.Equal(new[] { true, false }, rows.Select(r => r.IsSuccessCgiSetFirst.Value));

                var second = env.Get<SettingAudioExecCgiSetSecond>();
                second.SetList("Office", "Room01", "");
                Assert.True(second.IsFinishExecCgiSet.Value);
                // The second step succeeds only where the first one did, so row 1 stays false and
                // reports "Error response".
                Assert.Equal(new[] { true, false }, rows.Select(r => r.IsSuccessCgiSetSecond.Value));
                Assert.Equal(new[] { "", "Error response" }, rows.Select(r => r.Status.Value));
            }
        }

        [Fact]
        public void SystemSaveSetsTextApiAndRebootTimer()
        {
            using (var env = new Registered(2))
            {
                env[1].Values["RebootTimerEnable"] = "on";
                env[1].Values["RebootTimer"] = "7";
                env.Open(GroupSelectModel.PageType.KPage_SettingSystem);
                var rows = env.Get<SettingListSystemModel>().SettingListSystemData();
                // With the timer enabled at 7, the second device reads as schedule 8, while the
                // first device reads as 0. Schedule n thus stands for a timer of n−1, and 0 stands
                // for off.
                Assert.Equal(new[] { 0, 8 }, rows.Select(r => r.Schedule.Value));
                Assert.Equal(new[] { "S0000001", "S0000002" }, rows.Select(r => r.SerialNumber.Value));

                rows[0].ApiControl.Value = 1;
                rows[0].Schedule.Value = 5;
                rows[1].Schedule.Value = 0;
                var set = env.Get<SettingSystemExecCgiSet>();
                set.SetList("Office", "Room01", "");

                Assert.True(set.IsFinishExecCgiSet.Value);
                // Schedule 5 gives the timer "4" with enable "on", and ApiControl 1 turns the text
                // API on.
                Assert.Equal(new[] { "on", "on", "4" }, new[] { "TextApiEnable", "RebootTimerEnable", "RebootTimer" }.Select(k => env[0].Values[k]));
                // Schedule 0 turns the timer off but leaves the stored "7" in place.
                Assert.Equal(new[] { "off", "off", "7" }, new[] { "TextApiEnable", "RebootTimerEnable", "RebootTimer" }.Select(k => env[1].Values[k]));
                Assert.Equal(new[] { "", "" }, rows.Select(r => r.Status.Value));
            }
        }

        /// <summary>The saves block their caller until every reply is in; with the config unreadable they must still return.</summary>
        [Fact]
        public void SavesReturnWhenTheConfigCannotBeRead()
        {
            using (var env = new Registered(1))
            {
                File.WriteAllText(env.ConfigPath, "{ not json");
                var saves = new Action[]
                {
                    () => env.Get<SettingAudioExecCgiSetFirst>().SetList("Office", "Room01", ""),
                    () => env.Get<SettingAudioExecCgiSetSecond>().SetList("Office", "Room01", ""),
                    () => env.Get<SettingSystemExecCgiSet>().SetList("Office", "Room01", ""),
                };
                // Wait(5000) returns false if a save has not returned within 5000 ms, which fails
                // the test instead of hanging it.
                Assert.All(saves, save => Assert.True(Task.Run(save).Wait(5000)));
            }
        }

        [Fact]
        public void SystemRebootTakesTheDeviceAwayThenBack()
        {
            using (var env = new Registered(2))
            {
                env.Get<SettingSystemRebootModel>().Rebooting(env[0].Ip, "admin", "Admin_1234");

                // The rebooted device must stop answering and then answer again, while the other
                // device stays up throughout.
                Devices.WaitFor(() => !env[0].IsAnswering);
                Assert.True(env[1].IsAnswering);
                Devices.WaitFor(() => env[0].IsAnswering);
            }
        }
    }
}
