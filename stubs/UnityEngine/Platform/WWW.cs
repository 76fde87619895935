// Stand-in for the engine: WWW (real HTTP through HttpClient, file:// reads, bundles downloaded from http addresses), AssetBundle, AssetBundleRequest and Caching (plain).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    /// <summary>
    /// A web request started when made: GET, or POST when there is post data. http(s) goes out
    /// through HttpClient on a background task; file:// is read at once. A coroutine can yield
    /// it to wait until it is done. An HTTP status of 400 or more counts as an error.
    /// </summary>
    public class WWW : CustomYieldInstruction, IDisposable
    {
        static readonly HttpClient s_Client = new HttpClient();

        readonly string m_Url;
        readonly object m_Lock = new object();
        volatile bool m_IsDone;
        string m_Error;
        byte[] m_Bytes = new byte[0];
        Dictionary<string, string> m_ResponseHeaders = new Dictionary<string, string>();
        CancellationTokenSource m_Cancel;
        AssetBundle m_AssetBundle;
        bool m_IsBundleDownload;
        int m_BundleVersion;

        public WWW(string url) : this(url, null, null)
        {
        }

        public WWW(string url, byte[] postData) : this(url, postData, null)
        {
        }

        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            m_Url = url;
            threadPriority = ThreadPriority.Normal;
            Start(postData, headers);
        }

        /// <summary>A bundle's download: once done without error, it holds the bundle and the address counts as cached.</summary>
        WWW(string url, int bundleVersion)
        {
            m_Url = url;
            m_IsBundleDownload = true;
            m_BundleVersion = bundleVersion;
            threadPriority = ThreadPriority.Normal;
            Start(null, null);
        }

        WWW(string url, AssetBundle bundle)
        {
            m_Url = url;
            m_AssetBundle = bundle;
            m_IsDone = true;
        }

        void Start(byte[] postData, Dictionary<string, string> headers)
        {
            Uri uri;
            if (string.IsNullOrEmpty(m_Url) || !Uri.TryCreate(m_Url, UriKind.Absolute, out uri))
            {
                Finish("URL is not absolute", null, null);
                return;
            }
            if (uri.IsFile)
            {
                ReadFile(uri.LocalPath);
                return;
            }
            if (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps)
            {
                Finish("Unsupported protocol", null, null);
                return;
            }

            HttpRequestMessage request = new HttpRequestMessage(postData != null ? HttpMethod.Post : HttpMethod.Get, uri);
            if (postData != null)
            {
                ByteArrayContent content = new ByteArrayContent(postData);
                content.Headers.TryAddWithoutValidation("Content-Type", "application/x-www-form-urlencoded");
                request.Content = content;
            }
            if (headers != null)
            {
                foreach (KeyValuePair<string, string> h in headers)
                {
                    if (!request.Headers.TryAddWithoutValidation(h.Key, h.Value) && request.Content != null)
                    {
                        request.Content.Headers.Remove(h.Key);
                        request.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                    }
                }
            }
            m_Cancel = new CancellationTokenSource();
            CancellationToken token = m_Cancel.Token;
            Task.Run(async () =>
            {
                try
                {
                    using (HttpResponseMessage response = await s_Client.SendAsync(request, token).ConfigureAwait(false))
                    {
                        byte[] body = await response.Content.ReadAsByteArrayAsync(token).ConfigureAwait(false);
                        Dictionary<string, string> responseHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                        responseHeaders["STATUS"] = "HTTP/" + response.Version + " " + (int)response.StatusCode + " " + response.ReasonPhrase;
                        foreach (KeyValuePair<string, IEnumerable<string>> h in response.Headers)
                        {
                            responseHeaders[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);
                        }
                        foreach (KeyValuePair<string, IEnumerable<string>> h in response.Content.Headers)
                        {
                            responseHeaders[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);
                        }
                        int status = (int)response.StatusCode;
                        string error = status >= 400 ? status + " " + response.ReasonPhrase : null;
                        Finish(error, body, responseHeaders);
                    }
                }
                catch (OperationCanceledException)
                {
                    Finish("Request aborted", null, null);
                }
                catch (Exception e)
                {
                    Exception inner = e;
                    while (inner.InnerException != null)
                    {
                        inner = inner.InnerException;
                    }
                    Finish(inner.Message, null, null);
                }
                finally
                {
                    request.Dispose();
                }
            });
        }

        void ReadFile(string path)
        {
            try
            {
                byte[] data = File.ReadAllBytes(path);
                Dictionary<string, string> h = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                h["CONTENT-LENGTH"] = data.Length.ToString();
                Finish(null, data, h);
            }
            catch (Exception e)
            {
                Finish("Couldn't open file " + path + ": " + e.Message, null, null);
            }
        }

        void Finish(string error, byte[] body, Dictionary<string, string> headers)
        {
            lock (m_Lock)
            {
                if (m_IsDone)
                {
                    return;
                }
                m_Error = error;
                m_Bytes = body ?? new byte[0];
                m_ResponseHeaders = headers ?? new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                if (m_IsBundleDownload && error == null)
                {
                    Caching.MarkCached(m_Url, m_BundleVersion);
                }
                m_IsDone = true;
            }
        }

        public string url
        {
            get { return m_Url; }
        }

        public bool isDone
        {
            get { return m_IsDone; }
        }

        public override bool keepWaiting
        {
            get { return !m_IsDone; }
        }

        public float progress
        {
            // Only 0 before the request is done and 1 after it, unlike Unity, which reports
            // fractions while a download runs; uploadProgress below does the same.
            get { return m_IsDone ? 1.0f : 0.0f; }
        }

        public float uploadProgress
        {
            get { return m_IsDone ? 1.0f : 0.0f; }
        }

        /// <summary>
        /// Stored and never read: the request runs the same whatever priority is set, unlike Unity,
        /// which uses it for background decoding.
        /// </summary>
        public ThreadPriority threadPriority { get; set; }

        /// <summary>Null until done, and when the request succeeded.</summary>
        public string error
        {
            get
            {
                lock (m_Lock)
                {
                    return m_Error;
                }
            }
        }

        public byte[] bytes
        {
            get
            {
                lock (m_Lock)
                {
                    return m_Bytes;
                }
            }
        }

        public int bytesDownloaded
        {
            // Zero until the request is done, because the body is stored all at once in Finish,
            // unlike Unity, which counts up while data arrives.
            get { return bytes.Length; }
        }

        /// <summary>The body as UTF-8 text (empty until done).</summary>
        public string text
        {
            get
            {
                byte[] b = bytes;
                return Encoding.UTF8.GetString(b);
            }
        }

        /// <summary>Header names in upper case, with "STATUS" holding the status line.</summary>
        public Dictionary<string, string> responseHeaders
        {
            get
            {
                lock (m_Lock)
                {
                    return new Dictionary<string, string>(m_ResponseHeaders, StringComparer.OrdinalIgnoreCase);
                }
            }
        }

        /// <summary>A new texture of the downloaded image's size (8x8 when it is not a PNG or JPEG).</summary>
        public Texture2D texture
        {
            get
            {
                Texture2D t = new Texture2D(2, 2);
                if (!t.LoadImage(bytes))
                {
                    t.Resize(8, 8);
                }
                return t;
            }
        }

        public Texture2D textureNonReadable
        {
            // Gives the same readable texture as the texture property, unlike Unity, which returns
            // a texture with no CPU-readable copy of its pixels.
            get { return texture; }
        }

        public void LoadImageIntoTexture(Texture2D tex)
        {
            if (tex != null && !tex.LoadImage(bytes))
            {
                tex.Resize(8, 8);
            }
        }

        /// <summary>The bundle from LoadFromCacheOrDownload; null for an ordinary request and until a download is done.</summary>
        public AssetBundle assetBundle
        {
            get
            {
                if (m_AssetBundle == null && m_IsBundleDownload && m_IsDone && error == null)
                {
                    // The downloaded bytes are never read: the bundle is built from content
                    // registered for the address or its file name, unlike Unity, which decodes the
                    // bundle from the downloaded data.
                    m_AssetBundle = AssetBundle.ForUrl(m_Url);
                }
                return m_AssetBundle;
            }
        }

        /// <summary>Cancels a request still under way.</summary>
        public void Dispose()
        {
            CancellationTokenSource c = m_Cancel;
            if (c != null && !m_IsDone)
            {
                c.Cancel();
            }
        }

        /// <summary>Form encoding: letters, digits and -_. stay, a space becomes '+', anything else %XX of its UTF-8 bytes.</summary>
        public static string EscapeURL(string s)
        {
            return EscapeURL(s, Encoding.UTF8);
        }

        public static string EscapeURL(string s, Encoding e)
        {
            if (s == null)
            {
                return null;
            }
            if (s.Length == 0)
            {
                return "";
            }
            StringBuilder sb = new StringBuilder();
            foreach (byte b in e.GetBytes(s))
            {
                char c = (char)b;
                if ((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9') || c == '-' || c == '_' || c == '.')
                {
                    sb.Append(c);
                }
                else if (c == ' ')
                {
                    sb.Append('+');
                }
                else
                {
                    sb.Append('%').Append(((int)b).ToString("X2"));
                }
            }
            return sb.ToString();
        }

        public static string UnEscapeURL(string s)
        {
            return UnEscapeURL(s, Encoding.UTF8);
        }

        public static string UnEscapeURL(string s, Encoding e)
        {
            if (s == null)
            {
                return null;
            }
            List<byte> bytes = new List<byte>();
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                if (c == '+')
                {
                    bytes.Add((byte)' ');
                }
                else if (c == '%' && i + 2 < s.Length && IsHex(s[i + 1]) && IsHex(s[i + 2]))
                {
                    bytes.Add(Convert.ToByte(s.Substring(i + 1, 2), 16));
                    i += 2;
                }
                else
                {
                    bytes.AddRange(e.GetBytes(c.ToString()));
                }
            }
            return e.GetString(bytes.ToArray());
        }

        static bool IsHex(char c)
        {
            return (c >= '0' && c <= '9') || (c >= 'a' && c <= 'f') || (c >= 'A' && c <= 'F');
        }

        /// <summary>
        /// A plain AssetBundle holding the content registered for the address (or its file name),
        /// if any. An http(s) address not yet cached at that version is downloaded first (an
        /// error when the server has no such file), and counts as cached once fetched; any other
        /// address is done at once and counts as cached.
        /// </summary>
        public static WWW LoadFromCacheOrDownload(string url, int version)
        {
            return LoadFromCacheOrDownload(url, version, 0);
        }

        public static WWW LoadFromCacheOrDownload(string url, int version, uint crc)
        {
            // The crc argument is ignored here, unlike Unity, which checks the downloaded data
            // against a nonzero CRC and fails the request on a mismatch.
            if (url != null && !Caching.IsVersionCached(url, version) && (url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || url.StartsWith("https://", StringComparison.OrdinalIgnoreCase)))
            {
                return new WWW(url, version);
            }
            Caching.MarkCached(url, version);
            return new WWW(url, AssetBundle.ForUrl(url));
        }
    }

    /// <summary>
    /// A bundle of assets in name only: it holds what the host registered for its address (a main
    /// asset and named assets), else nothing.
    /// </summary>
    public sealed class AssetBundle : Object
    {
        sealed class Content
        {
            internal Object m_MainAsset;
            internal Object[] m_Assets;
        }

        static readonly Dictionary<string, Content> s_Registered = new Dictionary<string, Content>(StringComparer.OrdinalIgnoreCase);

        Object m_MainAsset;
        Object[] m_Assets = new Object[0];
        bool m_Unloaded;

        AssetBundle()
        {
        }

        /// <summary>What a bundle at this address (or with this file name) holds, for scene content.</summary>
        public static void RegisterContent(string urlOrFileName, Object mainAsset, params Object[] assets)
        {
            Content c = new Content();
            c.m_MainAsset = mainAsset;
            c.m_Assets = assets ?? new Object[0];
            s_Registered[urlOrFileName] = c;
        }

        internal static void ResetStatics()
        {
            s_Registered.Clear();
        }

        internal static AssetBundle ForUrl(string url)
        {
            AssetBundle b = new AssetBundle();
            string key = url ?? "";
            b.name = Path.GetFileName(key);
            Content c;
            if (s_Registered.TryGetValue(key, out c) || s_Registered.TryGetValue(Path.GetFileName(key), out c))
            {
                b.m_MainAsset = c.m_MainAsset;
                b.m_Assets = (Object[])c.m_Assets.Clone();
            }
            return b;
        }

        public Object mainAsset
        {
            get { return m_Unloaded ? null : m_MainAsset; }
        }

        static bool NameMatches(Object o, string name)
        {
            if (o == null || name == null)
            {
                return false;
            }
            string n = Path.GetFileNameWithoutExtension(name);
            return string.Equals(o.name, name, StringComparison.OrdinalIgnoreCase) || string.Equals(o.name, n, StringComparison.OrdinalIgnoreCase);
        }

        IEnumerable<Object> All()
        {
            if (m_Unloaded)
            {
                yield break;
            }
            if (m_MainAsset != null)
            {
                yield return m_MainAsset;
            }
            foreach (Object o in m_Assets)
            {
                if (o != null && !ReferenceEquals(o, m_MainAsset))
                {
                    yield return o;
                }
            }
        }

        public bool Contains(string name)
        {
            foreach (Object o in All())
            {
                if (NameMatches(o, name))
                {
                    return true;
                }
            }
            return false;
        }

        public string[] GetAllAssetNames()
        {
            List<string> names = new List<string>();
            foreach (Object o in All())
            {
                names.Add(o.name);
            }
            return names.ToArray();
        }

        public Object LoadAsset(string name, Type type)
        {
            foreach (Object o in All())
            {
                if (NameMatches(o, name) && (type == null || type.IsInstanceOfType(o)))
                {
                    return o;
                }
            }
            return null;
        }

        public Object LoadAsset(string name)
        {
            return LoadAsset(name, typeof(Object));
        }

        public T LoadAsset<T>(string name) where T : Object
        {
            return (T)LoadAsset(name, typeof(T));
        }

        public Object Load(string name)
        {
            return LoadAsset(name, typeof(Object));
        }

        public Object Load(string name, Type type)
        {
            return LoadAsset(name, type);
        }

        /// <summary>Done at once.</summary>
        public AssetBundleRequest LoadAssetAsync(string name, Type type)
        {
            AssetBundleRequest r = new AssetBundleRequest();
            Object found = LoadAsset(name, type);
            r.m_Assets = found != null ? new[] { found } : new Object[0];
            r.Complete();
            return r;
        }

        public AssetBundleRequest LoadAssetAsync(string name)
        {
            return LoadAssetAsync(name, typeof(Object));
        }

        public Object[] LoadAllAssets(Type type)
        {
            List<Object> found = new List<Object>();
            foreach (Object o in All())
            {
                if (type == null || type.IsInstanceOfType(o))
                {
                    found.Add(o);
                }
            }
            return found.ToArray();
        }

        public Object[] LoadAllAssets()
        {
            return LoadAllAssets(typeof(Object));
        }

        public T[] LoadAllAssets<T>() where T : Object
        {
            return Array.ConvertAll(LoadAllAssets(typeof(T)), o => (T)o);
        }

        public Object[] LoadAll(Type type)
        {
            return LoadAllAssets(type);
        }

        public Object[] LoadAll()
        {
            return LoadAllAssets(typeof(Object));
        }

        public AssetBundleRequest LoadAllAssetsAsync(Type type)
        {
            AssetBundleRequest r = new AssetBundleRequest();
            r.m_Assets = LoadAllAssets(type);
            r.Complete();
            return r;
        }

        /// <summary>The bundle empties; the assets already loaded from it stay (the registered content is shared).</summary>
        public void Unload(bool unloadAllLoadedObjects)
        {
            // unloadAllLoadedObjects is ignored here, unlike Unity, where true also destroys the
            // objects already loaded from the bundle.
            m_Unloaded = true;
        }
    }

    public class AssetBundleRequest : AsyncOperation
    {
        internal Object[] m_Assets = new Object[0];

        public Object asset
        {
            get { return m_Assets.Length > 0 ? m_Assets[0] : null; }
        }

        public Object[] allAssets
        {
            get { return (Object[])m_Assets.Clone(); }
        }
    }

    /// <summary>The download cache: which addresses and versions have been fetched.</summary>
    public static class Caching
    {
        static readonly HashSet<string> s_Cached = new HashSet<string>();

        static string Key(string url, int version)
        {
            return version + "|" + url;
        }

        internal static void ResetStatics()
        {
            CleanCache();
        }

        /// <summary>Called from a download's thread too.</summary>
        internal static void MarkCached(string url, int version)
        {
            lock (s_Cached)
            {
                s_Cached.Add(Key(url, version));
            }
        }

        public static bool IsVersionCached(string url, int version)
        {
            lock (s_Cached)
            {
                return s_Cached.Contains(Key(url, version));
            }
        }

        public static bool CleanCache()
        {
            lock (s_Cached)
            {
                s_Cached.Clear();
            }
            return true;
        }

        public static bool ready
        {
            get { return true; }
        }

        public static bool enabled
        {
            get { return true; }
        }
    }
}
