/*
 * Checks the first-run password setup and the config-file check the login page relies on. Each
 * test opens a TestEnv, takes its LoginModel and reads or overwrites the file at env.ConfigPath
 * between calls. The first test writes the password once and compares candidates against the
 * stored value. The second test steps one file through missing, valid, unparsable and versioned
 * states, and asserts what the check returns and whether it reports the file as broken.
 */
using System.IO;
using Norvilia.Models;
using Xunit;

namespace Norvilia.Tests
{
    public class LoginTests
    {
        [Fact]
        public void FirstRunStoresAHashThatLoginAccepts()
        {
            using (var env = new TestEnv())
            {
                var login = env.Get<LoginModel>();
                // Before anything is written there is no config file, so the check returns false.
                Assert.False(login.HasConfigFileEx());

                login.WriteConfigForLoginPageInit("Secret123");

                var text = File.ReadAllText(env.ConfigPath);
                // The password must not appear in plain text in the file. The Admin value starts
                // with "$2", as a bcrypt-format hash does.
                Assert.DoesNotContain("Secret123", text);
                Assert.Contains("\"Admin\": \"$2", text);
                Assert.True(login.CompareHashForLoginPageMain("Secret123", null));
                // A candidate that differs only in its last character is rejected.
                Assert.False(login.CompareHashForLoginPageMain("Secret124", null));
            }
        }

        /// <summary>The decision MainWindowViewModel.GoToLoginPage makes from HasConfigFileEx.</summary>
        [Fact]
        public void ConfigDecisionForTheLoginPage()
        {
            using (var env = new TestEnv())
            {
                var login = env.Get<LoginModel>();
                var broken = false;
                // A missing file returns false without invoking the callback, so a missing file is
                // not treated as broken.
                Assert.False(login.HasConfigFileEx(() => broken = true));
                Assert.False(broken);

                login.WriteConfigForLoginPageInit("Secret123");
                Assert.True(login.HasConfigFileEx(() => broken = true));
                Assert.False(broken);

                var path = env.ConfigPath;
                File.WriteAllText(path, "{ not json");
                // Text that does not parse as JSON returns false and invokes the callback.
                Assert.False(login.HasConfigFileEx(() => broken = true));
                Assert.True(broken);

                // A file holding only Search and Tree arrays is accepted.
                File.WriteAllText(path, "{\"Search\": [], \"Tree\": []}");
                // The flag is reset because the unparsable case above set it.
                broken = false;
                Assert.True(login.HasConfigFileEx(() => broken = true));
                Assert.False(broken);

                // With a Version field added, the check returns false without calling the
                // callback, and the file no longer exists afterwards.
                File.WriteAllText(path, "{\"Version\": \"2.0\", \"Search\": [], \"Tree\": []}");
                Assert.False(login.HasConfigFileEx(() => broken = true));
                Assert.False(broken);
                Assert.False(File.Exists(path));
            }
        }
    }
}
