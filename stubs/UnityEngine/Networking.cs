// Stand-in for the Unity engine (UnityEngine.Networking): UnityWebRequest, UnityWebRequestAsyncOperation,
// UnityWebRequestTexture, DownloadHandler, DownloadHandlerBuffer, DownloadHandlerTexture. Written from the callers
// in src/. Real HTTP through System.Net.Http on a background task, to loopback hosts only: any other host fails
// as on a device that cannot reach it, so a server on this machine answers and nothing leaves it.
using System;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        static readonly HttpClient client = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };

        readonly CancellationTokenSource cancel = new CancellationTokenSource();
        byte[] body;
        string contentType;
        volatile bool done;

        public UnityWebRequest(string url, string method)
        {
            this.url = url;
            this.method = method;
        }

        public string url { get; set; }
        public string method { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public bool isDone { get { return done; } }
        public bool isNetworkError { get; private set; }
        public bool isHttpError { get { return !isNetworkError && responseCode >= 400; } }
        public string error { get; private set; }
        public long responseCode { get; private set; }

        public static UnityWebRequest Get(string uri)
        {
            return new UnityWebRequest(uri, "GET") { downloadHandler = new DownloadHandlerBuffer() };
        }

        public static UnityWebRequest Post(string uri, WWWForm formData)
        {
            var request = new UnityWebRequest(uri, "POST") { downloadHandler = new DownloadHandlerBuffer() };
            request.body = formData.data;
            request.contentType = formData.headers["Content-Type"];
            return request;
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            // The request runs on a thread-pool task, so isDone, the response code and the
            // downloaded data change whenever the response arrives. In Unity the engine updates
            // them between frames instead.
            Task.Run(Run);
            return new UnityWebRequestAsyncOperation { webRequest = this };
        }

        [Obsolete("UnityWebRequest.Send() is obsolete. Use SendWebRequest().")]
        public AsyncOperation Send() { return SendWebRequest(); }

        public void Dispose() { cancel.Cancel(); }

        static bool IsLoopback(Uri uri)
        {
            IPAddress address;
            return uri.IsLoopback || (IPAddress.TryParse(uri.Host.Trim('[', ']'), out address) && IPAddress.IsLoopback(address));
        }

        async Task Run()
        {
            try
            {
                Uri uri;
                if (!Uri.TryCreate(url, UriKind.Absolute, out uri) || (uri.Scheme != "http" && uri.Scheme != "https"))
                {
                    Fail("Malformed URL");
                    return;
                }
                if (!IsLoopback(uri))
                {
                    Fail("Cannot resolve destination host");
                    return;
                }
                using (var message = new HttpRequestMessage(new HttpMethod(method), uri))
                {
                    if (body != null)
                    {
                        message.Content = new ByteArrayContent(body);
                        message.Content.Headers.TryAddWithoutValidation("Content-Type", contentType);
                    }
                    using (HttpResponseMessage response = await client.SendAsync(message, cancel.Token))
                    {
                        byte[] data = await response.Content.ReadAsByteArrayAsync(cancel.Token);
                        responseCode = (long)response.StatusCode;
                        if (downloadHandler != null)
                            downloadHandler.received = data;
                        if (responseCode >= 400)
                            error = "HTTP/1.1 " + responseCode + " " + response.ReasonPhrase;
                    }
                }
                done = true;
            }
            catch (OperationCanceledException)
            {
                Fail("Request aborted");
            }
            catch (Exception)
            {
                Fail("Cannot connect to destination host");
            }
        }

        void Fail(string message)
        {
            isNetworkError = true;
            error = message;
            done = true;
        }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
        public override bool isDone { get { return webRequest.isDone; } }
        /// <summary>
        /// Progress jumps straight from 0 to 1 when the request finishes, whereas Unity reports
        /// values in between while the request uploads and downloads.
        /// </summary>
        public override float progress { get { return webRequest.isDone ? 1f : 0f; } }
    }

    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri)
        {
            return new UnityWebRequest(uri, "GET") { downloadHandler = new DownloadHandlerTexture() };
        }
    }

    public class DownloadHandler : IDisposable
    {
        internal byte[] received;

        public byte[] data { get { return received; } }
        public string text { get { return received == null ? null : Encoding.UTF8.GetString(received); } }

        /// <summary>
        /// This does nothing in this stub, unlike Unity, whose Dispose releases the resources the
        /// handler holds.
        /// </summary>
        public void Dispose() { }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler
    {
    }

    public sealed class DownloadHandlerTexture : DownloadHandler
    {
        Texture2D loaded;

        public Texture2D texture
        {
            get
            {
                if (loaded == null && received != null)
                {
                    loaded = new Texture2D(2, 2);
                    loaded.LoadImage(received);
                }
                return loaded;
            }
        }
    }
}
