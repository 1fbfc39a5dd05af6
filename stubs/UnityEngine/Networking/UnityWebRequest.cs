// Stand-in for UnityEngine.Networking (Unity engine): web requests made for real through HttpClient, on a
// worker thread; the AsyncOperation from Send is done once the response (or a network error) is in.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public partial class UploadHandler
    {
        internal byte[] payload;

        public string contentType { get; set; }
    }

    public sealed partial class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) { payload = data; }
    }

    public partial class DownloadHandler
    {
        public byte[] data { get; internal set; }
    }

    public sealed partial class DownloadHandlerBuffer : DownloadHandler
    {
    }

    public partial class UnityWebRequest
    {
        static readonly HttpClient client = new HttpClient(new SocketsHttpHandler { RequestHeaderEncodingSelector = (name, request) => Encoding.UTF8 });

        readonly string url;
        readonly string method;
        readonly List<KeyValuePair<string, string>> headers = new List<KeyValuePair<string, string>>();

        public UnityWebRequest(string url, string method)
        {
            this.url = url;
            this.method = method;
        }

        public UploadHandler uploadHandler { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public long responseCode { get; private set; }
        public string error { get; private set; }

        /// <summary>True when no HTTP response came (a network error); an HTTP error status is not an error here.</summary>
        public bool isError { get { return error != null; } }

        public void SetRequestHeader(string name, string value)
        {
            headers.Add(new KeyValuePair<string, string>(name, value));
        }

        public AsyncOperation Send()
        {
            Task task = Fetch(url, method, uploadHandler, headers, (code, body) =>
            {
                responseCode = code;
                if (downloadHandler != null)
                {
                    downloadHandler.data = body;
                }
            }, message => error = message);
            return new AsyncOperation(() => task.IsCompleted);
        }

        /// <summary>Makes the request on a worker thread; counted in flight so the frame loop can wait for it.</summary>
        internal static Task Fetch(string url, string method, UploadHandler upload, List<KeyValuePair<string, string>> headers, Action<long, byte[]> received, Action<string> failed)
        {
            Interlocked.Increment(ref EngineLoop.requestsInFlight);
            return Task.Run(async () =>
            {
                try
                {
                    using (var request = new HttpRequestMessage(new HttpMethod(method), url))
                    {
                        if (upload != null)
                        {
                            request.Content = new ByteArrayContent(upload.payload);
                            if (upload.contentType != null)
                            {
                                request.Content.Headers.ContentType = MediaTypeHeaderValue.Parse(upload.contentType);
                            }
                        }
                        foreach (KeyValuePair<string, string> header in headers)
                        {
                            // Headers are added here without any check, but Unity's
                            // SetRequestHeader throws on an invalid name. A content header such as
                            // Content-Type is refused by HttpRequestMessage.Headers, so it is
                            // silently dropped here, while Unity sends it.
                            request.Headers.TryAddWithoutValidation(header.Key, header.Value);
                        }
                        using (HttpResponseMessage response = await client.SendAsync(request))
                        {
                            received((long)response.StatusCode, await response.Content.ReadAsByteArrayAsync());
                        }
                    }
                }
                catch (Exception e)
                {
                    // The error text is the .NET exception message, not Unity's own error wording.
                    failed(e.Message);
                }
                finally
                {
                    Interlocked.Decrement(ref EngineLoop.requestsInFlight);
                }
            });
        }
    }
}
