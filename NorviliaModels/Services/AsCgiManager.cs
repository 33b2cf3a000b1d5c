/*
 * Talks to a device's CGI over HTTP through three request kinds built on one base class. Inq, Set
 * and Post each pass Send a request factory and a reply handler. Send chains an Exchange onto the
 * instance's _queue, so one instance's requests run strictly in order on pool threads. Exchange
 * adds the credentials captured at call time and sends the request under its own timeout. When
 * polling it tries once more, and it always ends with a status and a body. All instances share one
 * HttpClient and one counter that pairs each send log line with its reply.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Norvilia.Services
{
    /// <summary>
    /// CGI通信の共通部分
    /// Every call returns at once; its callback runs once on a worker thread. The requests of one
    /// instance go out one after another, each callback finishing before the next is sent. A
    /// timeout, a refused connection or an unusable address reaches the callback as RequestTimeout.
    /// </summary>
    public abstract class AsCgiManager
    {
        /// <summary>
        /// The client-wide timeout is disabled because each request carries its own cancellation
        /// token, set to the caller's timeout in milliseconds.
        /// </summary>
        private static readonly HttpClient Client = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };
        /// <summary>
        /// Shared by all instances and incremented with Interlocked. Each request gets a unique
        /// number, which is passed to both its send log and its reply log.
        /// </summary>
        private static int _count;

        private readonly string _ipAddress;
        private readonly bool _isPolling;
        /// <summary>
        /// Not readonly, because SetUserPath replaces the credentials between requests.
        /// </summary>
        private string _user;
        private string _pass;
        /// <summary>
        /// Tail of this instance's request chain. It starts completed, so the first request runs at
        /// once.
        /// </summary>
        private Task _queue = Task.CompletedTask;
        private readonly object _lockQueue = new object();

        protected AsCgiManager(string ipAddress, string user, string pass, bool isPolling)
        {
            _ipAddress = ipAddress;
            _user = user;
            _pass = pass;
            _isPolling = isPolling;
        }

        /// <summary>
        /// 以降の要求の認証情報を切り替える
        /// </summary>
        public void SetUserPath(string user, string pass)
        {
            _user = user;
            _pass = pass;
        }

        protected string Url(string path)
        {
            return "http://" + _ipAddress + "/cgi/" + path;
        }

        /// <summary>
        /// Sends the request built by makeRequest, once more on a timeout when polling, and hands
        /// the status and body to onReply.
        /// </summary>
        protected void Send(Func<HttpRequestMessage> makeRequest, int timeout, Action<int, string> logSnd, Action<int, HttpStatusCode, string> onReply)
        {
            var cnt = Interlocked.Increment(ref _count);
            // Read before queueing, so a later SetUserPath does not affect requests already
            // waiting in the queue.
            var user = _user;
            var pass = _pass;
            lock (_lockQueue)
            {
                // ContinueWith with no options runs even if the previous exchange faulted, for
                // example when its callback threw. Unwrap makes the tail the whole async Exchange,
                // reply included, not just its start. TaskScheduler.Default keeps the work off the
                // caller's UI context.
                _queue = _queue.ContinueWith(_ => Exchange(cnt, user, pass, makeRequest, timeout, logSnd, onReply), TaskScheduler.Default).Unwrap();
            }
        }

        private async Task Exchange(int cnt, string user, string pass, Func<HttpRequestMessage> makeRequest, int timeout, Action<int, string> logSnd, Action<int, HttpStatusCode, string> onReply)
        {
            var statusCode = HttpStatusCode.RequestTimeout;
            string body = "";
            // Polling allows 2 tries, otherwise 1, and the loop stops at the first status other
            // than RequestTimeout. Example, polling: try 1 times out (408), try 2 returns 404, so
            // onReply gets 404. A real 408 from the device is also retried.
            for (var tries = _isPolling ? 2 : 1; tries > 0 && statusCode == HttpStatusCode.RequestTimeout; tries--)
            {
                try
                {
                    // The factory is called on every try because an HttpRequestMessage cannot be
                    // sent twice.
                    using (var request = makeRequest())
                    using (var cts = new CancellationTokenSource(timeout))
                    {
                        // A fresh connection per request: a pooled one may belong to a device
                        // that has since rebooted or moved, and would fail the request.
                        request.Headers.ConnectionClose = true;
                        if (user != null)
                        {
                            // Basic scheme: base64 of the UTF-8 bytes of "user:pass", with a null
                            // password sent as empty. When user is null, no header is added.
                            var token = Convert.ToBase64String(Encoding.UTF8.GetBytes(user + ":" + (pass ?? "")));
                            request.Headers.Authorization = new AuthenticationHeaderValue("Basic", token);
                        }
                        logSnd(cnt, request.RequestUri.ToString());
                        // The same token covers both the send and the body read, so the timeout
                        // bounds the whole exchange.
                        using (var response = await Client.SendAsync(request, cts.Token))
                        {
                            body = await response.Content.ReadAsStringAsync(cts.Token);
                            statusCode = response.StatusCode;
                        }
                    }
                }
                catch (Exception)
                {
                    // Cancellation, connection failures and bad addresses all become
                    // RequestTimeout. The body keeps whatever an earlier try stored.
                    statusCode = HttpStatusCode.RequestTimeout;
                }
            }
            onReply(cnt, statusCode, body);
        }
    }

    /// <summary>
    /// CGI INQ: GET /cgi/inquiry/{group}, the reply a flat JSON object of strings
    /// </summary>
    public class AsCgiManagerInq : AsCgiManager
    {
        private readonly int _timeout;

        public AsCgiManagerInq(string ipAddress, int timeout, string user, string pass, bool isPolling = false)
            : base(ipAddress, user, pass, isPolling)
        {
            _timeout = timeout;
        }

        public void Inq(string group, Action<HttpStatusCode, Dictionary<string, string>> callback)
        {
            Send(() => new HttpRequestMessage(HttpMethod.Get, Url("inquiry/" + group)), _timeout, AsLogCgi.LogInqSnd, (cnt, statusCode, body) =>
            {
                AsLogCgi.LogInqRes(cnt, statusCode, body);
                var dic = new Dictionary<string, string>();
                if (statusCode == HttpStatusCode.OK)
                {
                    try
                    {
                        // The body must be a JSON object whose values are strings. A literal null
                        // body is turned into an exception, so both bad JSON and null become
                        // status 500 with an empty dictionary. Any status other than 200 also
                        // yields an empty dictionary.
                        dic = JsonConvert.DeserializeObject<Dictionary<string, string>>(body) ?? throw new JsonException();
                    }
                    catch (Exception)
                    {
                        statusCode = HttpStatusCode.InternalServerError;
                        dic = new Dictionary<string, string>();
                    }
                }
                callback(statusCode, dic);
            });
        }
    }

    /// <summary>
    /// CGI SET: POST /cgi/command/{name}, the value as the body
    /// </summary>
    public class AsCgiManagerSet : AsCgiManager
    {
        private readonly int _timeout;

        public AsCgiManagerSet(string ipAddress, int timeout, string user, string pass, bool isPolling = false)
            : base(ipAddress, user, pass, isPolling)
        {
            _timeout = timeout;
        }

        public void Set(string name, string value, Action<HttpStatusCode> callback)
        {
            // A null value is sent as an empty text/plain body.
            Send(() => new HttpRequestMessage(HttpMethod.Post, Url("command/" + name)) { Content = new StringContent(value ?? "", Encoding.UTF8, "text/plain") },
                _timeout, AsLogCgi.LogSetSnd, (cnt, statusCode, body) =>
            {
                AsLogCgi.LogSetRes(cnt, statusCode);
                callback(statusCode);
            });
        }
    }

    /// <summary>
    /// CGI UPLOAD: POST /cgi/upload/{postType}, multipart/form-data with one part "file"
    /// </summary>
    public class AsCgiManagerMultipart : AsCgiManager
    {
        private readonly int _timeout;

        public AsCgiManagerMultipart(string ipAddress, int timeoutWriteBuf, int timeoutResponse, string user, string pass)
            : base(ipAddress, user, pass, false)
        {
            // One token covers upload and reply, so it gets the sum; for example, 30000 + 10000
            // gives 40000 ms.
            _timeout = timeoutWriteBuf + timeoutResponse;
        }

        public void Post(string postType, string filePath, Action<HttpStatusCode> callback)
        {
            Send(() =>
            {
                var content = new MultipartFormDataContent();
                // The file is read on the worker thread when the request is sent. A missing or
                // unreadable file throws there and reaches the callback as RequestTimeout, with no
                // retry, because uploads never poll.
                content.Add(new ByteArrayContent(File.ReadAllBytes(filePath)), "file", Path.GetFileName(filePath));
                return new HttpRequestMessage(HttpMethod.Post, Url("upload/" + postType)) { Content = content };
            }, _timeout, AsLogCgi.LogUploadSnd, (cnt, statusCode, body) =>
            {
                AsLogCgi.LogUploadRes(cnt, statusCode);
                callback(statusCode);
            });
        }
    }
}
