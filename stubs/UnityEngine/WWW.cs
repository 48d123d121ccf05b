// Stand-in for the Unity engine: WWW, Unity 4's web request. It does real HTTP through HttpClient in the background
// (file:// urls read the file), and a coroutine that yields it resumes once it is done. As in Unity, response header
// names are upper-cased, "STATUS" holds the status line, and a failed status sets error ("404 Not Found").
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;

namespace UnityEngine
{
    /// <summary>
    /// Each non-file request runs on a thread-pool task that blocks on the shared HttpClient, fills
    /// headers, bytes and error, and sets the volatile done flag last, so a caller that sees isDone
    /// also sees those results; the static pending count lets a caller wait until every request has
    /// answered.
    /// </summary>
    public sealed class WWW : IDisposable
    {
        private static readonly HttpClient s_client = new HttpClient();
        private static int s_pending;
        private readonly CancellationTokenSource m_cancel = new CancellationTokenSource();
        private volatile bool m_done;
        private byte[] m_bytes = new byte[0];

        public WWW(string url) : this(url, null, null) { }

        public WWW(string url, byte[] postData) : this(url, postData, null) { }

        public WWW(string url, byte[] postData, Hashtable headers)
        {
            this.url = url;
            responseHeaders = new Dictionary<string, string>();
            if (url.StartsWith("file://", StringComparison.OrdinalIgnoreCase)) ReadFile();
            else
            {
                Interlocked.Increment(ref s_pending);
                System.Threading.Tasks.Task.Run(() => Send(postData, headers));
            }
        }

        /// <summary>The stand-in's own entry: whether a request is waiting for its answer.</summary>
        public static bool AnyPending { get { return s_pending > 0; } }

        public string url { get; private set; }
        public bool isDone { get { return m_done; } }
        /// <summary>
        /// Progress here only jumps from 0 to 1 on completion, unlike Unity, which reports
        /// fractions while the download runs.
        /// </summary>
        public float progress { get { return m_done ? 1f : 0f; } }
        public string error { get; private set; }
        public byte[] bytes { get { return m_bytes; } }
        public string text { get { return Encoding.UTF8.GetString(m_bytes); } }
        public Dictionary<string, string> responseHeaders { get; private set; }
        public AssetBundle assetBundle { get { return m_bundle ?? (m_bundle = AssetBundle.FromBytes(m_bytes)); } }
        private AssetBundle m_bundle;

        private void ReadFile()
        {
            string path = Uri.UnescapeDataString(url.Substring("file://".Length));
            if (File.Exists(path)) m_bytes = File.ReadAllBytes(path);
            else error = "Couldn't open file " + path;
            m_done = true;
        }

        private void Send(byte[] postData, Hashtable headers)
        {
            try
            {
                var request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, url);
                if (postData != null) request.Content = new ByteArrayContent(postData);
                foreach (DictionaryEntry h in headers ?? new Hashtable())
                {
                    if (!request.Headers.TryAddWithoutValidation((string)h.Key, (string)h.Value))
                        request.Content?.Headers.TryAddWithoutValidation((string)h.Key, (string)h.Value);
                }
                using (HttpResponseMessage response = s_client.SendAsync(request, m_cancel.Token).Result)
                {
                    var found = new Dictionary<string, string>();
                    foreach (var h in response.Headers.Concat(response.Content.Headers))
                        found[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);
                    found["STATUS"] = "HTTP/" + response.Version + " " + (int)response.StatusCode + " " + response.ReasonPhrase;
                    responseHeaders = found;
                    m_bytes = response.Content.ReadAsByteArrayAsync().Result;
                    if (!response.IsSuccessStatusCode) error = (int)response.StatusCode + " " + response.ReasonPhrase;
                }
            }
            catch (Exception e)
            {
                error = (e.InnerException ?? e).Message;
            }
            m_done = true;
            Interlocked.Decrement(ref s_pending);
        }

        public void Dispose() { m_cancel.Cancel(); }
    }
}
