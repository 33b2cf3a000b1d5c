/*
 * Drives the models behind the main page's left pane and option pane without any views. Register
 * performs the first-run write, hands the admin password to the password model and stores a device
 * list. LoadLeftPane then runs tree correction, tree building and default selection in the order
 * the pane uses. Devices supplies simulated devices whose Values dictionary answers as each device
 * would. The tests compare the rendered group tree, the selected node, the rewritten config
 * entries and the re-encrypted device passwords.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Norvilia.Models;
using Norvilia.Services;
using Xunit;

namespace Norvilia.Tests
{
    public class MainPageTests
    {
        /// <summary>
        /// The admin password is shared by Register and the password-change test, which derives the
        /// old key from it.
        /// </summary>
        private const string Admin = "Admin_pass1";

        /// <summary>
        /// The entry uses the default user, and unless a cryptokey is passed, one marked
        /// SameAsAdmin with empty text. The paths "Old" and "Osaka" come from here and show whether
        /// correction replaced them.
        /// </summary>
        private static AsJsonInfoSearch Entry(string mac, string ip, string one, string two, AsJsonInfoSearchCryptokey password = null) => new AsJsonInfoSearch
        {
            ModelName = "MIC", MacAddress = mac, IpAddress = ip, SubnetMask = "255.255.255.0", Gateway = "127.0.0.1",
            Username = new AsJsonInfoSearchUsername { IsDefault = true, Username = "" },
            Cryptokey = password ?? new AsJsonInfoSearchCryptokey { SameAsAdmin = true, Cryptokey = "" },
            PathOne = one, PathTwo = two, PathThree = "", Name = "", Description = "",
        };

        /// <summary>First run, login, and the devices as the search's config writer registers them.</summary>
        private static void Register(TestEnv env, params AsJsonInfoSearch[] search)
        {
            env.Get<LoginModel>().WriteConfigForLoginPageInit(Admin);
            // Mirrors the login step, which gives the password model the admin password before any
            // device entry is stored.
            env.Get<CommonPasswordModel>().SetCryptokey(Admin);
            var json = env.Get<CommonJsonModel>();
            // Passes the config that the first-run write just produced, together with an
            // AsJsonInfo that carries only the Search list.
            json.WriteConfigFile(json.ReadConfigFile(), new AsJsonInfo { Search = search.ToList() });
        }

        /// <summary>What AsLeftPaneViewModel does on Loaded and then on OnFinishCorrectTree.</summary>
        private static void LoadLeftPane(TestEnv env)
        {
            var finished = false;
            // CorrectTree reports completion through its callback. The test blocks until the
            // callback fires, so the tree is built from the corrected config.
            env.Get<GroupGenTreeModel>().CorrectTree(() => finished = true);
            Devices.WaitFor(() => finished);
            env.Get<GroupGenTreeModel>().GenTreeMain(null);
            env.Get<GroupDefaultSelectModel>().Select();
        }

        /// <summary>
        /// Renders the tree as comma-separated names with children in parentheses. For example,
        /// Tokyo with children Floor1 (holding RoomA) and Floor2 becomes
        /// "Tokyo(Floor1(RoomA),Floor2)".
        /// </summary>
        private static string Tree(IEnumerable<GroupInfo> nodes) =>
            string.Join(",", nodes.Select(n => n.Name.Value + (n.Child == null ? "" : "(" + Tree(n.Child) + ")")));

        [Fact]
        public void TreeIsBuiltFromThePathsTheDevicesReport()
        {
            using (var env = new Devices(2))
            {
                env[0].Values["MicPath1"] = "Tokyo"; env[0].Values["MicPath2"] = "Floor1"; env[0].Values["MicPath3"] = "RoomA";
                env[1].Values["MicPath1"] = "Tokyo"; env[1].Values["MicPath2"] = "Floor2"; env[1].Values["MicPath3"] = "";
                // Both entries are stored with PathOne "Old", so the assertions below show that
                // the devices' own path values replaced it.
                Register(env, Entry(env[0].Mac, env[0].Ip, "Old", ""), Entry(env[1].Mac, env[1].Ip, "Old", ""));

                LoadLeftPane(env);

                // Both devices merge under one Tokyo node. The default selection lands on RoomA,
                // and every stored PathOne is rewritten to Tokyo.
                Assert.Equal("Tokyo(Floor1(RoomA),Floor2)", Tree(env.Get<GroupModel>().Root()));
                Assert.Equal("RoomA", env.Get<GroupSelectModel>().CurrentGroupInfo.Value.Name.Value);
                Assert.All(env.Get<LoginModel>().ReadConfigFile().Search, s => Assert.Equal("Tokyo", s.PathOne));

                // Refresh: the blocking rebuild selects the given path; a third path under an empty
                // second one is not taken.
                env[1].Values["MicPath1"] = "Osaka"; env[1].Values["MicPath2"] = ""; env[1].Values["MicPath3"] = "Hall";
                // Unlike GenTreeMain, this call blocks and selects the node named by the given
                // path.
                env.Get<GroupGenTreeModel>().GenTree(new GroupGenTreeModel.SelectPathInfo { pathOne = "Osaka" });
                // Osaka has no child because its third path is dropped while its second path is
                // empty. Tokyo loses Floor2 because device 1 no longer reports it.
                Assert.Equal("Osaka,Tokyo(Floor1(RoomA))", Tree(env.Get<GroupModel>().Root()));
                Assert.Equal("Osaka", env.Get<GroupSelectModel>().CurrentGroupInfo.Value.Name.Value);
            }
        }

        /// <summary>
        /// A device that does not answer keeps the paths stored for it, and the run still finishes;
        /// an unreadable config still finishes the run (the left pane then enables the tabs) and
        /// shows the message box.
        /// </summary>
        [Fact]
        public void TreeCorrectionFinishesWhenADeviceOrTheConfigFails()
        {
            using (var env = new Devices(1))
            {
                // Only one simulated device exists, so the second entry's address never answers.
                Register(env, Entry(env[0].Mac, env[0].Ip, "Old", ""), Entry("00-11-22-AA-BB-09", "127.0.0.9", "Osaka", "Hall"));

                LoadLeftPane(env);

                // The answering device's paths (Office/Room01) replace "Old". The silent entry
                // keeps its stored Osaka/Hall.
                Assert.Equal("Office(Room01),Osaka(Hall)", Tree(env.Get<GroupModel>().Root()));
            }
            using (var env = new TestEnv())
            {
                Register(env);
                // The file is broken after registration, so correction and tree building both meet
                // an unparsable config.
                File.WriteAllText(env.ConfigPath, "{ not json");

                LoadLeftPane(env);

                // The tree is empty, but LoadLeftPane returned, which means the correction
                // callback still fired.
                Assert.Empty(env.Get<GroupModel>().Root());
                Assert.True(env.Get<MainPageMessageBoxModel>().IsVisibleMessageBox.Value);
                Assert.Equal("Config file is broken.", env.Get<MainPageMessageBoxModel>().Message.Value);
            }
        }

        /// <summary>What AsOptionPaneViewModel.ClickOkButton does once the entries pass its checks.</summary>
        [Fact]
        public void NewAdminPasswordReplacesTheOldAndReencryptsDevicePasswords()
        {
            using (var env = new TestEnv())
            {
                var passwords = env.Get<CommonPasswordModel>();
                // The device's own password is encrypted with the key and IV derived from the old
                // admin password, as a stored entry would be.
                passwords.GenKeyFromPassword(Admin, out var oldKey, out var oldIv);
                var own = new AsJsonInfoSearchCryptokey { SameAsAdmin = false, Cryptokey = passwords.Encrypt("Device_pw1", oldKey, oldIv) };
                Register(env, Entry("00-11-22-AA-BB-01", "127.0.0.2", "Tokyo", ""), Entry("00-11-22-AA-BB-02", "127.0.0.3", "Tokyo", "", own));

                // The password model is switched to the new password before UpdateConfig receives
                // the old and new passwords.
                passwords.SetCryptokey("New_pass2");
                env.Get<OptionPasswordModel>().UpdateConfig(Admin, "New_pass2");

                var login = env.Get<LoginModel>();
                // Login now accepts only the new password.
                Assert.False(login.CompareHashForLoginPageMain(Admin, null));
                Assert.True(login.CompareHashForLoginPageMain("New_pass2", null));
                var search = login.ReadConfigFile().Search;
                passwords.GenKeyFromPassword("New_pass2", out var newKey, out var newIv);
                // After the update, the new key decrypts the device password and the old key no
                // longer yields it.
                Assert.Equal("Device_pw1", passwords.Decrypt(search[1].Cryptokey.Cryptokey, newKey, newIv));
                Assert.NotEqual("Device_pw1", passwords.Decrypt(search[1].Cryptokey.Cryptokey, oldKey, oldIv));
                // A SameAsAdmin entry keeps its flag and empty text, because it has no stored
                // password to re-encrypt.
                Assert.True(search[0].Cryptokey.SameAsAdmin);
                Assert.Equal("", search[0].Cryptokey.Cryptokey);
            }
        }
    }
}
