using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using Norvilia.DeviceStub;
using Norvilia.Models;
using Norvilia.Services;
using Xunit;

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

        /// <summary>Stops the pages' polling (TestEnv) before the devices go.</summary>
        public override void Dispose()
        {
            base.Dispose();
            Host.Dispose();
        }
    }

    /// <summary>
    /// Devices registered in the config the way the search's saver stores them (default user, the
    /// device password encrypted with the admin key), all at Office/Room01, with that tree node
    /// selected.
    /// </summary>
    internal class Registered : Devices
    {
        public const string Admin = "Secret123";

        public Registered(int count, params string[] storedPasswords) : base(count)
        {
            Get<LoginModel>().WriteConfigForLoginPageInit(Admin);
            var key = Get<CommonPasswordModel>();
            key.SetCryptokey(Admin);
            key.GenKeyFromPassword(out byte[] aesKey, out byte[] aesIv);
            var search = new List<AsJsonInfoSearch>();
            for (int i = 0; i < count; i++)
            {
                this[i].Values["MicPath2"] = "Room01";
                search.Add(new AsJsonInfoSearch
                {
                    ModelName = this[i].Values["ModelName"], MacAddress = this[i].Mac, IpAddress = this[i].Ip,
                    SubnetMask = "255.255.255.0", Gateway = "127.0.0.1",
                    Username = new AsJsonInfoSearchUsername { IsDefault = true, Username = "" },
                    Cryptokey = new AsJsonInfoSearchCryptokey { SameAsAdmin = false, Cryptokey = key.Encrypt(i < storedPasswords.Length ? storedPasswords[i] : this[i].Password, aesKey, aesIv) },
                    PathOne = "Office", PathTwo = "Room01", PathThree = "", Name = "Stored" + i, Description = "",
                });
            }
            var json = Get<CommonJsonModel>();
            json.WriteConfigFile(json.ReadConfigFile(), new AsJsonInfo { Search = search });
            Get<GroupGenTreeModel>().GenTreeMain();
            Get<GroupDefaultSelectModel>().Select();
        }

        /// <summary>Opens a page the way the tabs do: set the page, select the tree node, wait for its callback.</summary>
        public void Open(GroupSelectModel.PageType page)
        {
            var select = Get<GroupSelectModel>();
            select.CurrentPage = page;
            var done = new ManualResetEventSlim();
            select.SelectedTree(done.Set);
            Assert.True(done.Wait(10000));
        }
    }
}
