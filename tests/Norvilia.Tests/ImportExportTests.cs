using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Norvilia.Models;
using Norvilia.Services;
using Xunit;

namespace Norvilia.Tests
{
    public class ImportExportTests
    {
        internal const string Admin = "Secret123";

        /// <summary>First run with the admin password, then the entries written as the config writer does.</summary>
        internal static void Configure(TestEnv env, IEnumerable<AsJsonInfoSearch> entries)
        {
            // Writes a first-run config for this admin password; the round-trip test calls this
            // again to start from an empty config.
            env.Get<LoginModel>().WriteConfigForLoginPageInit(Admin);
            // Sets the key that later encryption and decryption of device passwords use.
            env.Get<CommonPasswordModel>().SetCryptokey(Admin);
            var json = env.Get<CommonJsonModel>();
            // Passes the config just read, together with new info holding the entries, to the
            // writer.
            json.WriteConfigFile(json.ReadConfigFile(), new AsJsonInfo { Search = entries.ToList() });
        }

        /// <summary>
        /// SameAsAdmin with an empty key makes the device's password the admin's.
        /// </summary>
        internal static AsJsonInfoSearch Entry(string ip, string mac, string name, string pathOne, string pathTwo) => new AsJsonInfoSearch
        {
            ModelName = "M1", MacAddress = mac, IpAddress = ip, SubnetMask = "255.255.255.0", Gateway = "127.0.0.1",
            Username = new AsJsonInfoSearchUsername { IsDefault = true, Username = "" },
            Cryptokey = new AsJsonInfoSearchCryptokey { SameAsAdmin = true, Cryptokey = "" },
            PathOne = pathOne, PathTwo = pathTwo, PathThree = "", Name = name, Description = "",
        };

        /// <summary>
        /// The stand-in devices registered under one node ("Office"), as they report themselves;
        /// device 0 keeps its own password, the others use the admin's.
        /// </summary>
        internal static void ConfigureDevices(Devices env, int count)
        {
            var password = env.Get<CommonPasswordModel>();
            password.SetCryptokey(Admin);
            // Derives the AES key and IV from the admin key; they encrypt device 0's own password
            // below.
            password.GenKeyFromPassword(out byte[] key, out byte[] iv);
            var entries = new List<AsJsonInfoSearch>();
            for (int i = 0; i < count; i++)
            {
                var d = env[i];
                // Device values are set so that each entry matches what the device reports, with
                // an empty second path and description "Desk" plus the index.
                d.Values["MicPath2"] = "";
                d.Values["MicDescription"] = "Desk" + i;
                var entry = Entry(d.Ip, d.Mac, d.Values["MicName"], d.Values["MicPath1"], "");
                entry.ModelName = d.Values["ModelName"];
                entry.Description = d.Values["MicDescription"];
                // Device 0 keeps its own password, stored encrypted. The other devices' passwords
                // are changed to the admin's, so their SameAsAdmin entries still authenticate.
                if (i == 0)
                {
                    entry.Cryptokey = new AsJsonInfoSearchCryptokey { SameAsAdmin = false, Cryptokey = password.Encrypt(d.Password, key, iv) };
                }
                else
                {
                    d.Password = Admin;
                }
                entries.Add(entry);
            }
            Configure(env, entries);
        }

        /// <summary>The tree as the left pane builds it, with its first node selected.</summary>
        internal static void SelectFirstNode(TestEnv env)
        {
            env.Get<GroupGenTreeModel>().GenTreeMain(null);
            env.Get<GroupDefaultSelectModel>().Select();
        }

        [Fact]
        public void ExportOfTwoDevicesImportedIntoAnEmptyConfigGivesTheSameDevices()
        {
            using (var env = new Devices(2))
            {
                ConfigureDevices(env, 2);
                SelectFirstNode(env);
                var json = env.Get<CommonJsonModel>();
                // Snapshot of the registered devices, compared with the config after the round
                // trip.
                var before = JsonConvert.SerializeObject(json.ReadConfigFile().Search);

                var select = env.Get<GroupSelectModel>();
                select.CurrentPage = GroupSelectModel.PageType.KPage_Export;
                var opened = false;
                select.SelectedTree(() => opened = true);
                // Asserted straight away, so the callback is expected to run before SelectedTree
                // returns.
                Assert.True(opened);
                var rows = env.Get<ExportModel>().ExportData();
                Assert.Equal(new[] { env[0].Ip, env[1].Ip }, rows.Select(r => r.Name.IpAddress.Value));
                var exportButton = env.Get<ExportButtonEnableModel>().IsEnableButton;
                // The export button stays disabled until at least one row is selected.
                Assert.False(exportButton.Value);
                rows[0].IsSelected.Value = true;
                Assert.True(exportButton.Value);
                rows[1].IsSelected.Value = true;
                var file = Path.Combine(env.Root, "export.json");
                env.Get<ExportModel>().Export(file);

                // An empty config, and devices that lost their names and places.
                env.Get<LoginModel>().WriteConfigForLoginPageInit(Admin);
                // The devices lose their names, descriptions and places, so the import must write
                // them back.
                for (int i = 0; i < 2; i++)
                {
                    env[i].Values["MicName"] = "Blank";
                    env[i].Values["MicDescription"] = "";
                    env[i].Values["MicPath1"] = "Store";
                }

                // A valid export is expected to read successfully into the import list.
                Assert.True(env.Get<ImportListSecondModel>().ReadImportFile(file));
                var third = env.Get<ImportListThirdModel>();
                third.GenList();
                Assert.Equal(2, third.ImportListThirdData().Count);
                // Sends each row to its device; IsFinishImport is set when all rows are done.
                third.SetList();
                Devices.WaitFor(() => third.IsFinishImport.Value);
                Assert.True(third.IsSuccess());
                // Writes the imported devices to the config, then rebuilds the tree and selects
                // its first node.
                third.UpdateConfigFile();
                env.Get<GroupGenTreeModel>().GenTree(null);
                env.Get<GroupDefaultSelectModel>().Select();

                // The config must match the snapshot taken before the export.
                Assert.Equal(before, JsonConvert.SerializeObject(json.ReadConfigFile().Search));
                // The names come back as the devices reported them when they were registered.
                Assert.Equal(new[] { "MIC-01", "MIC-02" }, new[] { env[0].Values["MicName"], env[1].Values["MicName"] });
                Assert.Equal(new[] { "Desk0", "Office" }, new[] { env[0].Values["MicDescription"], env[1].Values["MicPath1"] });
                Assert.Equal("Office", env.Get<GroupModel>().Root().Single().Name.Value);
                Assert.Equal("Office", env.Get<GroupSelectModel>().CurrentGroupInfo.Value.Name.Value);
            }
        }

        /// <summary>An exported file of the stand-in devices, then an empty config under another admin password.</summary>
        private static void ExportThenNewAdmin(Devices env, int count)
        {
            ConfigureDevices(env, count);
            var file = Path.Combine(env.Root, "export.json");
            // The config file itself serves as the exported file.
            File.Copy(env.ConfigPath, file);
            // Under a new admin password, device 0's stored key cannot be decrypted, so its
            // password row is expected to start empty.
            env.Get<LoginModel>().WriteConfigForLoginPageInit("Other456");
            env.Get<CommonPasswordModel>().SetCryptokey("Other456");
            Assert.True(env.Get<ImportListSecondModel>().ReadImportFile(file));
            env.Get<ImportListThirdModel>().GenList();
        }

        private static void Done(ImportListThirdModel third)
        {
            // Clearing the flag first makes the wait below need a new completion, not the previous
            // run's.
            third.IsFinishImport.Value = false;
            third.SetList();
            Devices.WaitFor(() => third.IsFinishImport.Value);
        }

        [Fact]
        public void AFileExportedUnderAnotherAdminPasswordImportsOnceThePasswordIsTyped()
        {
            using (var env = new Devices(1))
            {
                ExportThenNewAdmin(env, 1);
                var row = env.Get<ImportListSecondModel>().ImportListSecondData().Single();
                Assert.Equal("", row.Password.Password.Value);
                var third = env.Get<ImportListThirdModel>();
                Done(third);
                Assert.False(third.IsSuccess());
                // Without a password the device refuses the import.
                Assert.Equal("Error response", third.ImportListThirdData()[0].Status.Value);

                // With the device's password typed in, the retry succeeds.
                row.Password.Password.Value = env[0].Password;
                Done(third);
                Assert.True(third.IsSuccess());
                third.UpdateConfigFile();
                var password = env.Get<CommonPasswordModel>();
                password.GenKeyFromPassword(out byte[] key, out byte[] iv);
                var saved = env.Get<CommonJsonModel>().ReadConfigFile().Search.Single();
                // The saved key must decrypt, under the new admin key, to the device's own
                // password.
                Assert.Equal(env[0].Password, password.Decrypt(saved.Cryptokey.Cryptokey, key, iv));
            }
        }

        [Fact]
        public void AnInvalidRowIsRefusedAndNothingIsWritten()
        {
            using (var env = new Devices(1))
            {
                ExportThenNewAdmin(env, 1);
                // The password is supplied so that the empty path is the only fault in the row.
                env.Get<ImportListSecondModel>().ImportListSecondData()[0].Password.Password.Value = env[0].Password;
                var third = env.Get<ImportListThirdModel>();
                var row = third.ImportListThirdData().Single();
                row.PathOne.Value = "";
                row.Name.Value = "Back row";
                Done(third);
                Assert.False(third.IsSuccess());
                // The row is refused before anything is sent: the device keeps its name and path,
                // and the config stays empty.
                Assert.Equal("Path 1 is empty.", row.Status.Value);
                Assert.Equal("MIC-01", env[0].Values["MicName"]);
                Assert.Equal("Office", env[0].Values["MicPath1"]);
                Assert.Empty(env.Get<CommonJsonModel>().ReadConfigFile().Search);
            }
        }

        [Fact]
        public void AFileThatIsNotAConfigIsRefusedWithAMessage()
        {
            // No devices and no config are needed, since the file is refused before any device is
            // contacted.
            using (var env = new TestEnv())
            {
                var second = env.Get<ImportListSecondModel>();
                var messageBox = env.Get<MainPageMessageBoxModel>();
                var rowsBefore = second.ImportListSecondData().ToList();
                var file = Path.Combine(env.Root, "import.json");
                // A file that is not JSON, and JSON that is not an exported configuration, must
                // both be refused with the same message.
                foreach (var text in new[] { "{ not json", "{\"Name\": \"x\", \"Version\": \"1.0\"}" })
                {
                    File.WriteAllText(file, text);
                    // Hiding the box first lets each pass check that its own read showed the
                    // message.
                    messageBox.IsVisibleMessageBox.Value = false;
                    Assert.False(second.ReadImportFile(file));
                    Assert.True(messageBox.IsVisibleMessageBox.Value);
                    Assert.Equal("The file is not an exported configuration.", messageBox.Message.Value);
                    // A refused file must leave the import list as it was.
                    Assert.Equal(rowsBefore, second.ImportListSecondData());
                }
            }
        }

        [Fact]
        public void NetworkRowsAreTheConfiguredDevicesOfTheSelectedNode()
        {
            using (var env = new TestEnv())
            {
                Configure(env, new[]
                {
                    Entry("127.0.0.12", "00-11-22-AA-BB-12", "Lobby-1", "Lobby", ""),
                    Entry("127.0.0.13", "00-11-22-AA-BB-13", "Hall-1", "Hall", ""),
                    Entry("127.0.0.14", "00-11-22-AA-BB-14", "Hall-2F-1", "Hall", "2F"),
                    Entry("127.0.0.15", "00-11-22-AA-BB-15", "Hall-2F-2", "Hall", "2F"),
                });
                SelectFirstNode(env);   // Hall / 2F

                var select = env.Get<GroupSelectModel>();
                select.CurrentPage = GroupSelectModel.PageType.KPage_SettingNetwork;
                var opened = false;
                select.SelectedTree(() => opened = true);

                Assert.True(opened);
                var rows = env.Get<SettingListNetworkModel>().SettingListNetworkData();
                // Only entries under Hall/2F are listed, not those under Hall alone or under
                // Lobby.
                Assert.Equal(new[] { "Hall-2F-1", "Hall-2F-2" }, rows.Select(r => r.Name.Name.Value));
                Assert.Equal(new[] { "127.0.0.14", "127.0.0.15" }, rows.Select(r => r.IpAddress.Value));
                // Each row's setup link is built from its IP address.
                Assert.Equal(new[] { "http://127.0.0.14/", "http://127.0.0.15/" }, rows.Select(r => r.Setup.Url.Value));
                Assert.All(rows, r => Assert.Equal("255.255.255.0", r.SubnetMask.Value));
                Assert.All(rows, r => Assert.Equal("127.0.0.1", r.Gateway.Value));
            }
        }
    }
}
