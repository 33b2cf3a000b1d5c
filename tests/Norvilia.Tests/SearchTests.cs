/*
 * Tests the device search and the IP change against simulated devices from Devices, reading
 * results through the same singleton models the app uses. Each test runs the search through the
 * Search helper first, since the list and setting models only see devices after a query has
 * finished.
 */
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Norvilia.Models;
using Norvilia.Services;
using Xunit;

namespace Norvilia.Tests
{
    public class SearchTests
    {
        /// <summary>
        /// The finish flag is cleared before Search so that WaitFor cannot return at once on a true
        /// left over from an earlier query on the same singleton model; FinishProc runs only after
        /// the flag turns true.
        /// </summary>
        private static void Search(TestEnv env)
        {
            var query = env.Get<SearchRmipQueryModel>();
            query.IsFinishRmipQuery.Value = false;
            query.Search();
            Devices.WaitFor(() => query.IsFinishRmipQuery.Value);
            query.FinishProc();
        }

        [Fact]
        public void SearchFindsEveryDeviceAndNoneWithoutDevices()
        {
            using (var env = new Devices(2))
            {
                Search(env);
                var rows = env.Get<SearchListFirstModel>().SearchListFirstData();
                Assert.Equal(new[] { "00-11-22-AA-BB-01", "00-11-22-AA-BB-02" }, rows.Select(r => r.MacAddress.Value));
                Assert.Equal(new[] { "127.0.0.2", "127.0.0.3" }, rows.Select(r => r.IpAddress.Value));
                Assert.All(rows, r => Assert.Equal("255.255.255.0", r.SubnetMask.Value));
                Assert.All(rows, r => Assert.Equal("127.0.0.1", r.Gateway.Value));
                // Both rows are compared with the first device's ModelName, so every simulated
                // device must report the same value.
                Assert.All(rows, r => Assert.Equal(env[0].Values["ModelName"], r.ModelName.Value));
            }
            using (var env = new TestEnv())
            {
                // A plain TestEnv starts no devices, so a search aimed at this address must come
                // back with an empty list.
                System.Environment.SetEnvironmentVariable("NORVILIA_RMIP_ADDRESS", "127.0.0.1");
                Search(env);
                Assert.Empty(env.Get<SearchListFirstModel>().SearchListFirstData());
            }
        }

        [Fact]
        public void IpChangeMovesTheDeviceAndDuplicatesAreRefused()
        {
            using (var env = new Devices(2))
            {
                Search(env);
                var rows = env.Get<SearchListFirstModel>().SearchListFirstData();
                var setting = env.Get<SearchRmipSettingModel>();
                setting.StoreInitialList();

                rows[0].IpAddress.Value = "127.0.0.3";
                Assert.False(setting.Setting());
                Assert.Equal("Duplicate IP address.", rows[0].Status.Value);

                // An address no device holds is accepted, and success is read only after the
                // finish flag is set.
                rows[0].IpAddress.Value = "127.0.0.9";
                Assert.True(setting.Setting());
                Devices.WaitFor(() => setting.IsFinishRmipSetting.Value);
                Assert.True(setting.IsSuccess());

                // Each TaskCompletionSource turns the Inq callback into a value that .Result
                // blocks on. The new address answers OK and the old one times out, showing that
                // the device moved rather than gained a second address.
                var reply = new TaskCompletionSource<HttpStatusCode>();
                new AsCgiManagerInq("127.0.0.9", 1000, null, null).Inq("network", (s, d) => reply.SetResult(s));
                Assert.Equal(HttpStatusCode.OK, reply.Task.Result);
                var old = new TaskCompletionSource<HttpStatusCode>();
                new AsCgiManagerInq("127.0.0.2", 1000, null, null).Inq("network", (s, d) => old.SetResult(s));
                Assert.Equal(HttpStatusCode.RequestTimeout, old.Task.Result);
            }
        }
    }
}
