// Stand-in for Unity's WWW and WWWForm, written for this project; not Unity's code.
// A WWW makes a real HTTP request in the background; a coroutine that yields it resumes when done.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    /// <summary>
    /// Imitates Unity's WWW with one shared HttpClient: the constructor starts the request at once,
    /// and the error and text are readable once that task completes.
    /// </summary>
    public sealed class WWW : IDisposable
    {
        static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(15) };
        readonly Task task;
        byte[] _bytes = new byte[0];
        string _error;
        public readonly string url;
        public Dictionary<string, string> responseHeaders = new Dictionary<string, string>();

        public WWW(string url) : this(url, null, (Dictionary<string, string>)null) { }
        public WWW(string url, WWWForm form) : this(url, form.data, form.headers) { }

        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            this.url = url;
            task = Fetch(url, postData, headers);
        }

        async Task Fetch(string url, byte[] postData, Dictionary<string, string> headers)
        {
            try
            {
                var req = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, url);
                if (postData != null)
                {
                    req.Content = new ByteArrayContent(postData);
                    req.Content.Headers.TryAddWithoutValidation("Content-Type", "application/x-www-form-urlencoded");
                }
                if (headers != null)
                    foreach (var h in headers)
                        if (!req.Headers.TryAddWithoutValidation(h.Key, h.Value) && req.Content != null)
                        {
                            req.Content.Headers.Remove(h.Key);
                            req.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                        }
                using (var resp = await client.SendAsync(req).ConfigureAwait(false))
                {
                    _bytes = await resp.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                    foreach (var h in resp.Headers) responseHeaders[h.Key.ToUpperInvariant()] = string.Join(",", h.Value);
                    if (!resp.IsSuccessStatusCode) _error = (int)resp.StatusCode + " " + resp.ReasonPhrase;
                }
            }
            catch (Exception e)
            {
                _error = e.InnerException != null ? e.InnerException.Message : e.Message;
            }
        }

        public bool isDone { get { return task.IsCompleted; } }
        public string error { get { return isDone ? _error : null; } }
        public string text { get { return isDone ? Encoding.UTF8.GetString(_bytes) : ""; } }
        /// <summary>
        /// Always a new blank 1×1 texture that ignores the downloaded bytes, unlike Unity, which
        /// decodes the response into the texture.
        /// </summary>
        public Texture2D texture { get { return new Texture2D(1, 1); } }
        public void Dispose() { }

        public static string EscapeURL(string s) { return Uri.EscapeDataString(s); }
    }

    public sealed class WWWForm
    {
        readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
        public Dictionary<string, string> headers = new Dictionary<string, string>();

        public void AddField(string fieldName, string value) { fields.Add(new KeyValuePair<string, string>(fieldName, value)); }

        public byte[] data
        {
            get { return Encoding.UTF8.GetBytes(string.Join("&", fields.Select(f => Uri.EscapeDataString(f.Key) + "=" + Uri.EscapeDataString(f.Value ?? "")))); }
        }
    }
}
