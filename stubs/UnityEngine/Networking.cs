// Stand-in for the Unity engine: UnityWebRequest, real HTTP through System.Net.Http, finished in the background while frames go on.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UploadHandler
    {
        internal byte[] bytes = new byte[0];
    }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) { bytes = data ?? new byte[0]; }
    }

    public class DownloadHandler
    {
        internal byte[] bytes = new byte[0];

        public string text { get { return Encoding.UTF8.GetString(bytes); } }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler
    {
        public DownloadHandlerBuffer() { }
    }

    public class UnityWebRequestAsyncOperation
    {
        internal Task task;

        internal UnityWebRequestAsyncOperation() { }

        internal bool isDone { get { return task == null || task.IsCompleted; } }
    }

    public class UnityWebRequest : IDisposable
    {
        public const string kHttpVerbPOST = "POST";
        public const string kHttpVerbPUT = "PUT";

        public enum Result { InProgress = 0, Success = 1, ConnectionError = 2, ProtocolError = 3 }

        static readonly HttpClient client = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };

        readonly string url;
        readonly string method;
        readonly List<KeyValuePair<string, string>> headers = new List<KeyValuePair<string, string>>();
        UnityWebRequestAsyncOperation operation;

        public UnityWebRequest(string url, string method)
        {
            this.url = url;
            this.method = method;
        }

        public UploadHandler uploadHandler { get; set; }

        public DownloadHandler downloadHandler { get; set; }

        // Seconds; 0 waits for ever.
        public int timeout { get; set; }

        public long responseCode { get; private set; }

        public string error { get; private set; }

        public Result result { get; private set; } = Result.InProgress;

        public void SetRequestHeader(string name, string value) { headers.Add(new KeyValuePair<string, string>(name, value)); }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            // A second call sends the request again in this stub; Unity throws an
            // InvalidOperationException when a request is sent twice.
            operation = new UnityWebRequestAsyncOperation();
            operation.task = Task.Run(Send);
            return operation;
        }

        async Task Send()
        {
            using (var cancel = timeout > 0 ? new CancellationTokenSource(TimeSpan.FromSeconds(timeout)) : new CancellationTokenSource())
            {
                try
                {
                    var request = new HttpRequestMessage(new HttpMethod(method), url);
                    if (uploadHandler != null) request.Content = new ByteArrayContent(uploadHandler.bytes);
                    // Content headers such as Content-Type are refused by the request and go on its content.
                    foreach (var h in headers)
                        if (!request.Headers.TryAddWithoutValidation(h.Key, h.Value) && request.Content != null)
                            request.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                    using (var response = await client.SendAsync(request, cancel.Token).ConfigureAwait(false))
                    {
                        responseCode = (long)response.StatusCode;
                        var body = await response.Content.ReadAsByteArrayAsync(cancel.Token).ConfigureAwait(false);
                        if (downloadHandler != null) downloadHandler.bytes = body;
                        if (responseCode >= 400)
                        {
                            error = "HTTP/1.1 " + responseCode + " " + response.ReasonPhrase;
                            result = Result.ProtocolError;
                        }
                        else result = Result.Success;
                    }
                }
                catch (OperationCanceledException)
                {
                    error = "Request timeout";
                    result = Result.ConnectionError;
                }
                catch (Exception e) when (e is HttpRequestException || e is InvalidOperationException || e is UriFormatException)
                {
                    error = "Cannot connect to destination host";
                    result = Result.ConnectionError;
                }
            }
        }

        public void Dispose()
        {
            if (operation != null && operation.task != null && !operation.task.IsCompleted) operation.task.Wait(TimeSpan.FromSeconds(1));
        }
    }
}
