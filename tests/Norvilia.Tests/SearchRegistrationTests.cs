/*
 * Tests steps 3 and Done of the device search against two simulated devices. Prepare runs the
 * first-run setup, the UDP search and a hand-built step 2, then returns the step-3 rows. The first
 * test reads device values into those rows and writes edits back through SearchCgiThirdListModel,
 * including a device that refuses the login. The second test checks row validation in
 * SearchCompletionJsonModel and what UpdateConfigFile saves: the order of entries, the credential
 * flags, the encrypted password and the group tree.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Norvilia.Models;
using Norvilia.Services;
using Reactive.Bindings;
using Xunit;

namespace Norvilia.Tests
{
    /// <summary>
    /// Steps 3 and Done of the search: device 0 logs in as the default user with the admin password,
    /// device 1 with its own username and password typed into step 2.
    /// </summary>
    public class SearchRegistrationTests
    {
        /// <summary>
        /// The same value serves as the first-run admin password and as device 0's login password.
        /// </summary>
        private const string Admin = "Secret123";

        /// <summary>
        /// First run, UDP search, step-2 rows, step-3 rows. SearchGenSecondListModel can't build the
        /// step-2 rows here (their constructor needs WPF), so they are made without it, holding what
        /// that model and the row's text boxes put in them.
        /// </summary>
        private static ReactiveCollection<SearchListThirdInfo> Prepare(Devices env)
        {
            env.Get<LoginModel>().WriteConfigForLoginPageInit(Admin);
            env.Get<CommonPasswordModel>().SetCryptokey(Admin);
            // Device 0 accepts the admin password. Device 1 accepts only op1 with Op1_pass, so
            // each login mode has one device that proves it.
            env[0].Password = Admin;
            env[1].User = "op1";
            env[1].Password = "Op1_pass";

            var query = env.Get<SearchRmipQueryModel>();
            // The search runs asynchronously. FinishProc is called only after IsFinishRmipQuery
            // turns true.
            query.Search();
            Devices.WaitFor(() => query.IsFinishRmipQuery.Value);
            query.FinishProc();

            var second = env.Get<SearchListSecondModel>().SearchListSecondData();
            foreach (var first in env.Get<SearchListFirstModel>().SearchListFirstData())
            {
                // GetUninitializedObject skips the constructor, so every property the step-3
                // builder reads is assigned by hand below.
                var row = (SearchListSecondInfo)RuntimeHelpers.GetUninitializedObject(typeof(SearchListSecondInfo));
                row.InternalID = new ReactiveProperty<int>(first.InternalID.Value);
                row.IsSelected = new ReactiveProperty<bool>(true);
                row.ModelName = new ReactiveProperty<string>(first.ModelName.Value);
                row.IpAddress = new ReactiveProperty<string>(first.IpAddress.Value);
                row.Username = new SearchListSecondInfoUsername();
                row.Password = new SearchListSecondInfoPassword();
                // This is true only when exactly one row precedes the current one, so the second
                // device found uses its own username and password.
                var own = second.Count == 1;
                // A selected box means the default user and the admin password. The later
                // assertions expect IsDefault and SameAsAdmin on device 0.
                row.Username.IsSelected.Value = !own;
                row.Password.IsSelected.Value = !own;
                // what the username and password boxes' TextChanged write
                row.Username.Raw.Value = own ? "op1" : "";
                row.Password.Raw.Value = own ? "Op1_pass" : "";
                second.Add(row);
            }
            // Step-3 rows are built from the step-2 rows added above.
            env.Get<SearchGenThirdListModel>().SetSearchListThirdModel();
            return env.Get<SearchListThirdModel>().SearchListThirdData();
        }

        [Fact]
        public void ThirdStepReadsTheDevicesAndSetsTheEditedValues()
        {
            using (var env = new Devices(2))
            {
                var third = Prepare(env);
                env[0].Values["MicDescription"] = "Desk-1";
                env[1].Values["MicDescription"] = "Desk-2";
                var cgi = env.Get<SearchCgiThirdListModel>();

                // GetList fills the rows as the devices answer. The wait uses PathTwo because it
                // is the last field here that becomes non-empty.
                cgi.GetList();
                // MicPath2 is the last non-empty field the reply copies in
                Devices.WaitFor(() => third.All(t => t.PathTwo.Value != ""));
                for (var i = 0; i < 2; i++)
                {
                    Assert.Equal(env[i].Values["MicName"], third[i].Name.Value);
                    // Each device reports Office, Room01 or Room02, an empty third path, and the
                    // description set above.
                    Assert.Equal(new[] { "Desk-" + (i + 1), "Office", "Room0" + (i + 1), "" },
                        new[] { third[i].Description.Value, third[i].PathOne.Value, third[i].PathTwo.Value, third[i].PathThree.Value });
                }

                // Done: every row marked successful, then set
                for (var i = 0; i < 2; i++)
                {
                    third[i].Name.Value = "Hall-" + i;
                    third[i].PathThree.Value = "Seat" + i;
                    third[i].IsSuccess.Value = true;
                }
                // The flag is cleared first, so the wait below sees this run finish and not an
                // earlier one.
                cgi.IsFinishCgiThirdList.Value = false;
                cgi.SetList();
                Devices.WaitFor(() => cgi.IsFinishCgiThirdList.Value);
                for (var i = 0; i < 2; i++)
                {
                    Assert.Equal("Hall-" + i, env[i].Values["MicName"]);
                    Assert.Equal("Seat" + i, env[i].Values["MicPath3"]);
                    // Both logins succeed, so both rows stay marked successful.
                    Assert.True(third[i].IsSuccess.Value);
                }

                // a refused login fails that row only, and the step still finishes
                env[1].Password = "Changed_1";
                // Both rows are renamed, but device 1 now refuses the stored password.
                third[0].Name.Value = "Stage";
                third[1].Name.Value = "Stage";
                cgi.IsFinishCgiThirdList.Value = false;
                cgi.SetList();
                Devices.WaitFor(() => cgi.IsFinishCgiThirdList.Value);
                Assert.Equal("Stage", env[0].Values["MicName"]);
                // Device 1 keeps its earlier name Hall-1, while device 0 takes "Stage".
                Assert.Equal("Hall-1", env[1].Values["MicName"]);
                Assert.False(third[1].IsSuccess.Value);
                // The failed row reports "Error response", and SetList still raised the finish
                // flag.
                Assert.Equal("Error response", third[1].Status.Value);
            }
        }

        [Fact]
        public void DoneRefusesInvalidRowsAndSavesTheSelectedDevicesWithEncryptedPasswords()
        {
            using (var env = new Devices(2))
            {
                var third = Prepare(env);
                var json = env.Get<CommonJsonModel>();
                // This entry's MAC matches no simulated device, so it should survive the save
                // unchanged.
                var other = new AsJsonInfoSearch
                {
                    ModelName = "M", MacAddress = "00-11-22-AA-BB-09", IpAddress = "127.0.0.9", SubnetMask = "255.255.255.0", Gateway = "127.0.0.1",
                    Username = new AsJsonInfoSearchUsername { IsDefault = true, Username = "" },
                    Cryptokey = new AsJsonInfoSearchCryptokey { SameAsAdmin = true, Cryptokey = "" },
                    PathOne = "Lab1", PathTwo = "", PathThree = "", Name = "Old9", Description = ""
                };
                // The copy reuses device 0's MAC under another name, to show that the saved row
                // for that MAC replaces it.
                var stale = new AsJsonInfoSearch(other) { MacAddress = env[0].Mac, Name = "Stale" };
                // The config written at first run is read and written back with these two entries
                // as its device list.
                json.WriteConfigFile(json.ReadConfigFile(null), new AsJsonInfo { Search = new List<AsJsonInfoSearch> { other, stale } });

                for (var i = 0; i < 2; i++)
                {
                    third[i].PathOne.Value = "Office";
                    third[i].PathTwo.Value = "Room0" + (i + 1);
                    third[i].Name.Value = "Mic-0" + (i + 1);
                    third[i].IsSuccess.Value = true;
                }
                // Row 0 gets a PathOne of "Off". Row 1 gets a third path under an empty second
                // path.
                third[0].PathOne.Value = "Off";
                third[1].PathTwo.Value = "";
                third[1].PathThree.Value = "Seat1";
                var completion = env.Get<SearchCompletionJsonModel>();
                completion.SetStatus();
                // Each row fails for its own reason, and SetStatus clears IsSuccess on both.
                Assert.Equal(new[] { "Invalid entry", "Path 2 must not be empty if Path 3 is valid." }, third.Select(t => t.Status.Value));
                Assert.All(third, t => Assert.False(t.IsSuccess.Value));

                third[0].PathOne.Value = "Office";
                third[1].PathTwo.Value = "Room02";
                third[1].PathThree.Value = "";
                // IsSuccess is set back to true because the failed check cleared it.
                foreach (var t in third) t.IsSuccess.Value = true;
                completion.SetStatus();
                Assert.All(third, t => Assert.True(t.IsSuccess.Value));

                completion.UpdateConfigFile();
                var saved = json.ReadConfigFile(null);
                // The saved list starts with the two selected devices and ends with the unrelated
                // entry. The stale entry with device 0's MAC is gone.
                Assert.Equal(new[] { env[0].Mac, env[1].Mac, other.MacAddress }, saved.Search.Select(s => s.MacAddress));
                Assert.Equal(new[] { "Mic-01", "Mic-02", "Old9" }, saved.Search.Select(s => s.Name));
                var (dev0, dev1) = (saved.Search[0], saved.Search[1]);
                // Device 0 is saved with the default user and SameAsAdmin, and its username and
                // cryptokey text are empty.
                Assert.True(dev0.Username.IsDefault == true && dev0.Username.Username == "");
                Assert.True(dev0.Cryptokey.SameAsAdmin == true && dev0.Cryptokey.Cryptokey == "");
                Assert.True(dev1.Username.IsDefault == false && dev1.Cryptokey.SameAsAdmin == false);
                Assert.Equal("op1", dev1.Username.Username);
                // Device 1's password does not appear in plain text anywhere in the file.
                Assert.DoesNotContain("Op1_pass", File.ReadAllText(env.ConfigPath));
                var password = env.Get<CommonPasswordModel>();
                // The overload without a password argument yields a key and IV that decrypt device
                // 1's stored password, following SetCryptokey in Prepare.
                password.GenKeyFromPassword(out var key, out var iv);
                Assert.Equal("Op1_pass", password.Decrypt(dev1.Cryptokey.Cryptokey, key, iv));

                // Tree lists Lab1 before Office. Lab1 points at index 2 of Search, where the
                // unrelated entry sits.
                Assert.Equal(new[] { "Lab1", "Office" }, saved.Tree.Select(t => t.Name));
                Assert.Equal(new[] { 2 }, saved.Tree[0].SearchInfoIdx);
                Assert.Equal(new[] { "Room01", "Room02" }, saved.Tree[1].Child.Select(c => c.Name));
                // Office's children Room01 and Room02 point at the two devices, which are indices
                // 0 and 1.
                Assert.Equal(new[] { 0, 1 }, saved.Tree[1].Child.SelectMany(c => c.SearchInfoIdx));
            }
        }
    }
}
