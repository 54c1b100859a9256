// Stands in for UnityEngine.WWW, WWWForm and Caching. A WWW is a real HTTP GET run on a background task
// (HttpTransfer, shared with UnityWebRequest); `yield return www` waits until it is done. Nothing is cached,
// so Caching.IsVersionCached answers false.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    // One HTTP exchange on a background task; every field is final once IsDone is set.
    internal sealed class HttpTransfer
    {
        private static readonly HttpClient Client = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };
        private readonly CancellationTokenSource _cancellation = new CancellationTokenSource();
        private readonly Action<HttpTransfer> _completed;
        private long _bytesDownloaded;
        private long _contentLength = -1;
        private volatile bool _isDone;

        public HttpTransfer(HttpRequestMessage request, int timeoutSeconds, Action<HttpTransfer> completed = null)
        {
            _completed = completed;
            if (timeoutSeconds > 0)
            {
                _cancellation.CancelAfter(TimeSpan.FromSeconds(timeoutSeconds));
            }
            Task.Run(() => RunAsync(request));
        }

        public bool IsDone => _isDone;

        public long StatusCode { get; private set; }

        public string Error { get; private set; }

        public byte[] Data { get; private set; } = new byte[0];

        public Dictionary<string, string> Headers { get; } = new Dictionary<string, string>();

        public long BytesDownloaded => Interlocked.Read(ref _bytesDownloaded);

        public float Progress
        {
            get
            {
                var length = Interlocked.Read(ref _contentLength);
                return _isDone ? 1f : length > 0 ? Math.Min(0.99f, (float)BytesDownloaded / length) : 0f;
            }
        }

        public void Abort()
        {
            _cancellation.Cancel();
        }

        private async Task RunAsync(HttpRequestMessage request)
        {
            try
            {
                using (var response = await Client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead,
                           _cancellation.Token))
                {
                    StatusCode = (int)response.StatusCode;
                    foreach (var header in response.Headers.Concat(response.Content.Headers))
                    {
                        Headers[header.Key] = string.Join(", ", header.Value);
                    }
                    Interlocked.Exchange(ref _contentLength, response.Content.Headers.ContentLength ?? -1);
                    var body = new MemoryStream();
                    using (var stream = await response.Content.ReadAsStreamAsync(_cancellation.Token))
                    {
                        var buffer = new byte[16384];
                        int read;
                        while ((read = await stream.ReadAsync(buffer, 0, buffer.Length, _cancellation.Token)) > 0)
                        {
                            body.Write(buffer, 0, read);
                            Interlocked.Add(ref _bytesDownloaded, read);
                        }
                    }
                    Data = body.ToArray();
                    if (!response.IsSuccessStatusCode)
                    {
                        Error = StatusCode + " " + response.ReasonPhrase;
                    }
                }
            }
            catch (OperationCanceledException)
            {
                Error = "Request aborted or timed out";
            }
            catch (Exception e)
            {
                Error = e.Message;
            }
            finally
            {
                request.Dispose();
                _completed?.Invoke(this);
                _isDone = true;
            }
        }
    }

    public class WWW : CustomYieldInstruction, IDisposable
    {
        private readonly HttpTransfer _transfer;

        public WWW(string url)
        {
            this.url = url;
            _transfer = new HttpTransfer(new HttpRequestMessage(HttpMethod.Get, url), 0);
        }

        public string url { get; }

        public override bool keepWaiting => !isDone;

        public bool isDone => _transfer.IsDone;

        public float progress => _transfer.Progress;

        public string error => isDone ? _transfer.Error : null;

        public byte[] bytes => isDone ? _transfer.Data : new byte[0];

        public string text => Encoding.UTF8.GetString(bytes).TrimStart('\uFEFF');

        public Dictionary<string, string> responseHeaders =>
            isDone ? _transfer.Headers : new Dictionary<string, string>();

        public Texture2D texture
        {
            get
            {
                var texture = new Texture2D(2, 2);
                LoadImageIntoTexture(texture);
                return texture;
            }
        }

        public AssetBundle assetBundle => null;

        public void LoadImageIntoTexture(Texture2D texture)
        {
            texture.LoadImage(bytes);
        }

        public void Dispose()
        {
            _transfer.Abort();
        }
    }

    public class WWWForm
    {
        private readonly List<string> _fields = new List<string>();

        public Dictionary<string, string> headers => new Dictionary<string, string>
        {
            { "Content-Type", "application/x-www-form-urlencoded" }
        };

        public byte[] data => Encoding.UTF8.GetBytes(string.Join("&", _fields));

        public void AddField(string fieldName, string value)
        {
            _fields.Add(Uri.EscapeDataString(fieldName) + "=" + Uri.EscapeDataString(value ?? string.Empty));
        }
    }

    public static class Caching
    {
        public static bool ready => true;

        public static bool IsVersionCached(string url, int version)
        {
            return false;
        }
    }
}
