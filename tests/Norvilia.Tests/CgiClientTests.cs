using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Norvilia;
using Norvilia.Services;
using Xunit;

namespace Norvilia.Tests
{
    public class CgiClientTests
    {
        /// <summary>
        /// Listening on port 0 makes the OS assign a free port; stopping the listener frees it
        /// again for the HttpListener that follows.
        /// </summary>
        private static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            var port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        /// <summary>A listener that answers inquiries with JSON and commands only to admin:pw.</summary>
        private static HttpListener Listen(int port, ConcurrentQueue<string> seen)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            Task.Run(async () =>
            {
                // Stopping the listener makes GetContextAsync throw, and the catch ends this loop.
                while (listener.IsListening)
                {
                    HttpListenerContext ctx;
                    try { ctx = await listener.GetContextAsync(); } catch (Exception) { return; }
                    seen.Enqueue(ctx.Request.HttpMethod + " " + ctx.Request.Url.AbsolutePath);
                    // The Authorization header value that a non-GET request must carry to be
                    // accepted.
                    var good = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes("admin:pw"));
                    // GET is answered whatever credentials are sent, so the inquiry below works
                    // with a null user and password.
                    if (ctx.Request.HttpMethod == "GET")
                    {
                        var body = Encoding.UTF8.GetBytes("{\"MacAddress\":\"00:11:22:AA:BB:01\"}");
                        ctx.Response.ContentType = "application/json";
                        ctx.Response.OutputStream.Write(body, 0, body.Length);
                    }
                    else if (ctx.Request.Headers["Authorization"] != good)
                    {
                        ctx.Response.StatusCode = 401;
                    }
                    // Closing sends the response; a request that is neither GET nor refused gets
                    // the default status 200.
                    ctx.Response.Close();
                }
            });
            return listener;
        }

        [Fact]
        public void InqSetAndUnreachableAddress()
        {
            var port = FreePort();
            var seen = new ConcurrentQueue<string>();
            var listener = Listen(port, seen);
            try
            {
                var ip = "127.0.0.1:" + port;
                var inq = new TaskCompletionSource<(HttpStatusCode, Dictionary<string, string>)>();
                // The callback receives the status and the JSON body parsed into a dictionary;
                // .Result below blocks until it runs.
                new AsCgiManagerInq(ip, 1000, null, null).Inq("network", (s, d) => inq.SetResult((s, d)));
                var (status, dic) = inq.Task.Result;
                Assert.Equal(HttpStatusCode.OK, status);
                Assert.Equal("00:11:22:AA:BB:01", dic["MacAddress"]);
                // An inquiry for "network" is expected to be sent as GET to /cgi/inquiry/network.
                Assert.Contains("GET /cgi/inquiry/network", seen);

                // The wrong password draws a 401, which the callback sees as Unauthorized.
                var set = new AsCgiManagerSet(ip, 1000, "admin", "wrong");
                var denied = new TaskCompletionSource<HttpStatusCode>();
                set.Set("MicName", "A", s => denied.SetResult(s));
                Assert.Equal(HttpStatusCode.Unauthorized, denied.Task.Result);
                // New credentials on the same sender are used for its next Set, which is then
                // accepted with 200.
                set.SetUserPath("admin", "pw");
                var accepted = new TaskCompletionSource<HttpStatusCode>();
                set.Set("MicName", "A", s => accepted.SetResult(s));
                Assert.Equal(HttpStatusCode.OK, accepted.Task.Result);
            }
            finally
            {
                // From here on nothing listens on the port, so the next inquiry cannot connect.
                listener.Stop();
            }

            var calls = 0;
            var done = new ManualResetEventSlim();
            // With a 300 ms timeout and no server, the callback is expected to get RequestTimeout.
            new AsCgiManagerInq("127.0.0.1:" + port, 300, null, null, true).Inq("network", (s, d) =>
            {
                Interlocked.Increment(ref calls);
                Assert.Equal(HttpStatusCode.RequestTimeout, s);
                done.Set();
            });
            Assert.True(done.Wait(5000));
            // The wait past the first callback gives a second callback time to arrive; the count
            // must still be 1.
            Thread.Sleep(700);
            Assert.Equal(1, calls);
        }
            [Fact]
        public void OneSendersRepliesArriveOneAtATimeInOrder()
        {
            using (var env = new Devices(1))
            {
                var set = new AsCgiManagerSet(env[0].Ip, 3000, env[0].User, env[0].Password);
                var order = new ConcurrentQueue<int>();
                int inside = 0, overlaps = 0;
                // Six Sets are queued without waiting. Each callback sleeps 50 ms while counting
                // how many callbacks are running, so any overlap or reordering would show.
                for (int i = 0; i < 6; i++)
                {
                    var n = i;
                    set.Set("MicName", "N" + n, s =>
                    {
                        if (Interlocked.Increment(ref inside) > 1) Interlocked.Increment(ref overlaps);
                        Thread.Sleep(50);
                        order.Enqueue(n);
                        Interlocked.Decrement(ref inside);
                    });
                }
                Devices.WaitFor(() => order.Count == 6);
                Assert.Equal(0, overlaps);
                Assert.Equal(new[] { 0, 1, 2, 3, 4, 5 }, order);
                // "N5" confirms that the last write queued was also the last one the device
                // applied.
                Assert.Equal("N5", env[0].Values["MicName"]);
            }
        }
        [Fact]
        public void InquiryIsWrittenToTheCgiLogInTheConfigFolder()
        {
            using (var env = new Devices(1))
            {
                // Sets up log4net, including the log that this test reads back.
                AsLogCgi.Configure();
                try
                {
                    var done = new ManualResetEventSlim();
                    new AsCgiManagerInq(env[0].Ip, 3000, env[0].User, env[0].Password).Inq("network", (s, d) => done.Set());
                    Assert.True(done.Wait(5000));
                    var path = Path.Combine(new AsJsonService(null).ConfigDir(), "Cgi.log");
                    string log;
                    // FileShare.ReadWrite lets the file be read while the logger still has it open
                    // for writing.
                    using (var reader = new StreamReader(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                    {
                        log = reader.ReadToEnd();
                    }
                    Assert.Contains("http://" + env[0].Ip + "/cgi/inquiry/network", log);
                    Assert.Contains("statusCode:OK responseData:{", log);
                }
                finally
                {
                    // Resetting log4net stops this logging from carrying into other tests.
                    log4net.LogManager.ResetConfiguration();
                }
            }
        }
}
}
