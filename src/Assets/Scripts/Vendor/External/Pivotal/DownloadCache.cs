using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

public class DownloadCache
{
    public class CacheFileInfo
    {
        public const string FILE_EXT = ".info";

        public string filename;
        public string uri;
        public string responseUri;
        public string contentType;
        public DateTime expiry;
        public bool bExpires;
        public string etag;
        public int partialStart;
        public int partialEnd;
        public int length;
        public DateTime lastModified = DateTime.MinValue;

        public LinkedListNode<CacheFileInfo> lruNode;

        public CacheFileInfo(string filename)
        {
            this.filename = filename;
            this.bExpires = false;
        }

        public void SaveMeta(string path, bool encrypted)
        {
            var dict = new Dictionary<string, object>(1);

            if (uri != null)
                dict.Add("uri", uri);
            if (responseUri != null)
                dict.Add("responseUri", responseUri);
            if (contentType != null)
                dict.Add("contentType", contentType);
            if (bExpires)
                dict.Add("expires", DraranorHttp.DateString(expiry));
            if (etag != null)
                dict.Add("etag", etag);
            if (lastModified > DateTime.MinValue)
                dict.Add("lastModified", DraranorHttp.DateString(lastModified));

            if (length != 0)
                dict.Add("length", length);

            if (partialStart != 0)
                dict.Add("partialStart", partialStart);
            if (partialEnd != 0)
                dict.Add("partialEnd", partialEnd);

            try {
                string infoPath = path + filename + FILE_EXT;

                Persist.WriteAllText(infoPath, MiniJSON.Json.Serialize(dict), encrypted);
            } catch {
            }
        }

        public void LoadMeta(string path, bool encrypted)
        {
            string infoPath = path + filename + FILE_EXT;
            if (!File.Exists(infoPath))
                return;

            try {
                var dict = MiniJSON.Json.Deserialize(Persist.ReadAllText(infoPath, encrypted)) as Dictionary<string, object>;

                object value;

                if (dict.TryGetValue("uri", out value))
                    uri = value as string;
                if (dict.TryGetValue("responseUri", out value))
                    responseUri = value as string;
                if (dict.TryGetValue("contentType", out value))
                    contentType = value as string;
                if (dict.TryGetValue("expires", out value)) {
                    bExpires = true;
                    if (value is string)
                        DraranorHttp.TryParseDate(value as string, out expiry);
                    else if (value is long)
                        expiry = DateTime.FromFileTimeUtc((long)value);
                }
                if (dict.TryGetValue("etag", out value))
                    etag = value as string;
                if (dict.TryGetValue("lastModified", out value))
                    DraranorHttp.TryParseDate(value as string, out lastModified);
                if (dict.TryGetValue("length", out value))
                    length = (int)(long)value;
                if (dict.TryGetValue("partialStart", out value))
                    partialStart = (int)(long)value;
                if (dict.TryGetValue("partialEnd", out value))
                    partialEnd = (int)(long)value;
            } catch {
            }
        }

        public bool HasExpired()
        {
            return bExpires && DateTime.UtcNow >= expiry;
        }

        public bool TryConvertRange(ref int start, ref int end)
        {
            if (start < 0 || end < 0) {
                return false;
            }

            if (end == 0) {
                if (length == 0) {
                    return false;
                }
                end = length - 1;
            } else if (length > 0 && end >= length) {
                end = length - 1;
            }

            if (end < start) {
                return false;
            }

            return true;
        }

        public bool CanSatisfyRange(int start, int end)
        {
            // If partialEnd == 0, this is the unset value.
            // If partialStart != 0, it will never be end == 0.
            if (partialStart == 0 && partialEnd == 0) {
                return true;
            }

            if (!TryConvertRange(ref start, ref end)) {
                return false;
            }

            return partialStart <= start && end <= partialEnd;
        }
    }
    
    class DescendedDateComparer : IComparer<System.DateTime> {
        public int Compare (System.DateTime x, System.DateTime y) {
            int result = Comparer<System.DateTime>.Default.Compare(x, y);
            return result == 0 ? 1 : -result;
        }
    }

    string name;
    int capacity;
    bool encrypted;
    public string cachePath { get; private set; }

    public const string DATA_FILE_EXT = ".data";

    LinkedList<CacheFileInfo> filesLru;
    Dictionary<string, CacheFileInfo> filesDict;

    public int FileCount { get { return filesDict.Count; } }
    public IEnumerable<string> FileNames { get { return filesDict.Keys; } }

    public Action<string> onRemoveFile;

    public DownloadCache(string name, bool useTemporaryCache, int capacity = -1, bool encrypt = false)
    {
        this.name = name;
        this.capacity = capacity;
        this.encrypted = encrypt;

        string basePath = useTemporaryCache ? GetTemporaryCacheDirectory() : GetPersistantDataDirectory();
        cachePath = basePath + "/" + this.name + "/";

        Init();
        Clean();
    }

    bool EnsureDirectory()
    {
        try {
            if (!Directory.Exists(cachePath)) {
                Directory.CreateDirectory(cachePath);
            }

            return true;
        } catch {
        }

        return false;
    }

    public static string GetTemporaryCacheDirectory() {
#if UNITY_ANDROID
        return android.app.Activity.current.getCacheDir();
#elif UNITY_IOS
        return Application.temporaryCachePath;
#else
        return Application.temporaryCachePath;
#endif
    }

    public static string GetPersistantDataDirectory() {
#if UNITY_ANDROID
        return android.app.Activity.current.getFilesDir();
#elif UNITY_IOS
        return UnityEngine.iOS.Device.generation.Generation() == UnityEngine.iOS.DeviceGeneration.iPhoneUnknown ? Application.persistentDataPath: Application.persistentDataPath;
#else
        return Application.persistentDataPath;
#endif
    }

    public string GetPath(string filename)
    {
        return cachePath + filename + DATA_FILE_EXT;
    }

    void Init()
    {
        filesDict = new Dictionary<string, CacheFileInfo>((capacity == -1) ? 1 : capacity);
        if (capacity > 0) {
            filesLru = new LinkedList<CacheFileInfo>();
        }

        try {
            if (!Directory.Exists(cachePath))
                return;

            var files = Directory.GetFiles(cachePath);

            foreach (var file in files) {
                if (!file.EndsWith(DATA_FILE_EXT))
                    continue;

                int len = file.Length - cachePath.Length - DATA_FILE_EXT.Length;
                CacheFileInfo cfi = new CacheFileInfo(file.Substring(cachePath.Length, len));
                cfi.LoadMeta(cachePath, encrypted);

                filesDict.Add(cfi.filename, cfi);
            }

            if (capacity <= 0)
                return;

            // Fetch in order of last access in the file system.
            var sorted = new SortedList<DateTime, CacheFileInfo>(new DescendedDateComparer());

            foreach (var pair in filesDict) {
                DateTime date = File.GetLastAccessTimeUtc(GetPath(pair.Value.filename));
                sorted.Add(date, pair.Value);
            }

            foreach (var cfi in sorted.Values) {
                cfi.lruNode = filesLru.AddFirst(cfi);
            }
        } catch {
        }
    }

    void Clean()
    {
        if (filesLru == null)
            return;

        while (filesLru.Count > capacity) {
            RemoveFile(filesLru.First.Value);
        }
    }

    public CacheFileInfo GetFileInfo(string filename)
    {
        CacheFileInfo cfi;
        if (filesDict.TryGetValue(filename, out cfi)) {
            return cfi;
        }

        return null;
    }

    private void SetFileUsed(CacheFileInfo cfi)
    {
        if (filesLru == null)
            return;

        filesLru.Remove(cfi.lruNode);
        filesLru.AddLast(cfi.lruNode);
    }

    public CacheFileInfo SetFileUsed(string name)
    {
        CacheFileInfo cfi;

        if (filesDict.TryGetValue(name, out cfi)) {
            SetFileUsed(cfi);
        } else {
            cfi = new CacheFileInfo(name);
            filesDict.Add(cfi.filename, cfi);

            if (filesLru != null) {
                cfi.lruNode = filesLru.AddLast(cfi);
                Clean();
            }
        }

        return cfi;
    }

    void RemoveFile(CacheFileInfo cfi)
    {
        string path = GetPath(cfi.filename);
        if (onRemoveFile != null)
            onRemoveFile(path);

        if (cfi.lruNode != null) {
            filesLru.Remove(cfi.lruNode);
        }
        filesDict.Remove(cfi.filename);

        try {
            if (File.Exists(path)) {
                File.Delete(path);
            }
            if (File.Exists(cachePath + cfi.filename + CacheFileInfo.FILE_EXT)) {
                File.Delete(cachePath + cfi.filename + CacheFileInfo.FILE_EXT);
            }
        } catch {
        }
    }

    public void RemoveFile(string name)
    {
        CacheFileInfo cfi;
        if (filesDict.TryGetValue(name, out cfi)) {
            RemoveFile(cfi);
        }
    }

    public void CopyFrom(string filename, string origin)
    {
        string dest = GetPath(filename);
        try {
            if (File.Exists(cachePath + filename + CacheFileInfo.FILE_EXT))
                File.Delete(cachePath + filename + CacheFileInfo.FILE_EXT);

            EnsureDirectory();
            File.Copy(origin, dest, true);
            SetFileUsed(filename);
        } catch {
        }
    }

    public void CopyTo(string filename, string dest)
    {
        try {
            File.Copy(GetPath(filename), dest, true);
            SetFileUsed(filename);
        } catch {
        }
    }

    string GetHashFromUri(string uri)
    {
        using (var md5 = MD5.Create()) {
            var data = md5.ComputeHash(Encoding.UTF8.GetBytes(uri));

            var sb = new StringBuilder();
            for (int i = 0; i < data.Length; ++i) {
                sb.Append(data[i].ToString("x2"));
            }

            return sb.ToString();
        }
    }

    Dictionary<string, string> ParseCacheControl(string value)
    {
        string[] entries = value.Split(',');
        var dict = new Dictionary<string, string>(entries.Length);

        foreach (string token in entries) {
            string entry = token.Trim(new char[]{' ', '\t'}).ToLowerInvariant();

            int equals = entry.IndexOf('=');
            if (equals >= 0) {
                string entryValue = entry.Substring(equals + 1);
                if (entryValue[0] == '"' && entryValue[entryValue.Length - 1] == '"') {
                    entryValue = entryValue.Substring(1, entryValue.Length - 2);
                }
                dict[entry.Substring(0, equals)] = entryValue;
            } else {
                dict[entry] = null;
            }
        }

        return dict;
    }

    bool TryStoreCacheInfo(DraranorHttp http, string uri, string filename) {
        string dateHeader = http.response.GetResponseHeader("Date");
        DateTime date;
        if (dateHeader == null || !DraranorHttp.TryParseDate(dateHeader, out date)) {
            date = DateTime.UtcNow;
        }

        bool allowCache = false;
        bool hasMaxAge = false;
        bool expires = true;
        DateTime limit = DateTime.MinValue;

        string cacheControl = http.response.GetResponseHeader("Cache-Control");
        if (cacheControl != null) {
            var dict = ParseCacheControl(cacheControl);

            allowCache = dict.ContainsKey("public") || dict.ContainsKey("private");

            string maxAge;
            if (dict.TryGetValue("max-age", out maxAge)) {
                allowCache = true;
                hasMaxAge = true;

                // Unlikely to be valid values.
                ulong seconds;
                if (UInt64.TryParse(maxAge, out seconds)) {
                    limit = date.AddSeconds(seconds);
                }
            }

            if (dict.ContainsKey("immutable")) {
                expires = false;
            }

            bool revalidateMaxAge = dict.ContainsKey("no-cache") || dict.ContainsKey("must-revalidate");
            if (revalidateMaxAge || dict.ContainsKey("no-store")) {
                allowCache = false;
            }
        }

        if (cacheControl == null || (allowCache && !hasMaxAge)) {
            string expiresHeader = http.response.GetResponseHeader("Expires");
            if (expiresHeader != null) {
                allowCache = true;
                if (DraranorHttp.TryParseDate(expiresHeader, out limit)) {
                    expires = limit < DateTime.UtcNow.AddDays(365);
                }
            }
        }

        if (!allowCache) {
            RemoveFile(filename);
            return false;
        }

        var statusCode = http.response.StatusCode;
        int start = 0;
        int end = 0;
        int length = 0;

        // Check the content range of partials, and update our caching variable.
        if (statusCode == System.Net.HttpStatusCode.PartialContent) {
            try {
                var numberStyle = System.Globalization.NumberStyles.None;
                var contentRange = http.response.GetResponseHeader("Content-Range");
                int dash = contentRange.IndexOf('-', 6);
                int slash = contentRange.IndexOf('/', dash);

                start = int.Parse(contentRange.Substring(6, dash - 6), numberStyle);
                end = int.Parse(contentRange.Substring(dash + 1, slash - dash - 1), numberStyle);
                var totalLengthPart = contentRange.Substring(slash + 1);

                if (totalLengthPart != "*") {
                    length = int.Parse(totalLengthPart, numberStyle);
                }

                if (end < start) {
                    return false;
                }
                if (length != 0 && length <= end) {
                    return false;
                }
            } catch {
                return false;
            }
        }

        EnsureDirectory();

        CacheFileInfo cfi = SetFileUsed(filename);

        cfi.uri = uri;
        var responseUri = http.response.ResponseUri.ToString();
        if (responseUri != uri) {
            cfi.responseUri = responseUri;
        }
        if (http.response.ContentType != null) {
            cfi.contentType = http.response.ContentType;
        }

        // If this isn't a 304, reset in case the result has no Last-Modified.
        // Real web servers will respond to 304 with Last-Modified, we just assume it's correct.
        if (statusCode != System.Net.HttpStatusCode.NotModified) {
            cfi.lastModified = DateTime.MinValue;
        }
        var lastModified = http.response.GetResponseHeader("Last-Modified");
        if (!String.IsNullOrEmpty(lastModified)) {
            DraranorHttp.TryParseDate(lastModified, out cfi.lastModified);
        }

        var etag = http.response.GetResponseHeader("ETag");
        if (!String.IsNullOrEmpty(etag)) {
            cfi.etag = etag;
        }

        cfi.bExpires = expires;
        cfi.expiry = limit;

        if (statusCode == System.Net.HttpStatusCode.PartialContent) {
            cfi.partialStart = start;
            cfi.partialEnd = end;
            cfi.length = length;
        } else if (statusCode != System.Net.HttpStatusCode.NotModified) {
            cfi.partialStart = 0;
            cfi.partialEnd = 0;
            cfi.length = (int)http.response.ContentLength;
        }

        cfi.SaveMeta(cachePath, encrypted);
        return true;
    }

    bool IsValidPartial(DraranorHttp http) {
        if (http.response == null || http.response.StatusCode != System.Net.HttpStatusCode.PartialContent)
            return false;

        string range = http.response.GetResponseHeader("Content-Range");
        return range != null && range.StartsWith("bytes ");
    }

    class PendingRequest {
        public DraranorHttp http;
        public Action<DraranorHttp, bool> onCompletion;
    }

    Dictionary<string, PendingRequest> pendingFetches = new Dictionary<string, PendingRequest>();

    void FetchToCache(string filename, string uri, int rangeStart, int rangeEnd, Action<DraranorHttp, bool> onCompletion)
    {
        CacheFileInfo cacheInfo;
        PendingRequest req;
        bool cacheCanSatisfy = false;

        if (filesDict.TryGetValue(filename, out cacheInfo)) {
            cacheCanSatisfy = cacheInfo.CanSatisfyRange(rangeStart, rangeEnd);
            if (cacheCanSatisfy && !cacheInfo.HasExpired()) {
                try {
                    SetFileUsed(cacheInfo);
                    onCompletion(null, true);
                } catch {
                }
                return;
            }
        }

        if (pendingFetches.TryGetValue(filename, out req)) {
            req.onCompletion += onCompletion;
            return;
        }

        req = new PendingRequest();
        req.onCompletion += onCompletion;
        pendingFetches.Add(filename, req);

        var request = System.Net.WebRequest.Create(uri) as System.Net.HttpWebRequest;
        request.Method = "GET";

        if (cacheCanSatisfy) {
            if (cacheInfo.lastModified > DateTime.MinValue) {
                request.IfModifiedSince = cacheInfo.lastModified;
            }
            if (cacheInfo.etag != null) {
                request.Headers.Add("If-None-Match", cacheInfo.etag);
            }
        }

        // 0-0 is a special range, unfortunately.  We don't want that.
        if (rangeStart != 0 || rangeEnd != 0) {
            if (rangeEnd == 0) {
                request.AddRange(rangeStart);
            } else {
                request.AddRange(rangeStart, rangeEnd);
            }
        }

        req.http = DraranorHttp.Request(request);
        req.http.onResponse = (http) => {
            pendingFetches.Remove(filename);

            if (http.errorMessage != null && IsValidPartial(http)) {
                http.errorMessage = null;
            }

            if (http.errorMessage != null || (http.bytes == null && http.text == null)) {
                if (cacheInfo != null) {
                    if (http.response != null && http.response.StatusCode == System.Net.HttpStatusCode.NotModified) {
                        TryStoreCacheInfo(http, uri, filename);
                    }
                    req.onCompletion(null, cacheCanSatisfy);
                } else {
                    req.onCompletion(null, false);
                }
                return;
            }

            try {
                if (TryStoreCacheInfo(http, uri, filename)) {
                    EnsureDirectory();
                    if (http.bytes != null) {
                        Persist.WriteAllBytes(GetPath(filename), http.bytes, encrypted);
                    } else {
                        Persist.WriteAllText(GetPath(filename), http.text, encrypted);
                    }
                }
            } catch (Exception) {
            }

            req.onCompletion(http, false);
        };
    }

    bool IsResourceUri(string uri) {
        return uri.StartsWith(RESOURCE_URI_PROTOCOL);
    }

    const string RESOURCE_URI_PROTOCOL = "res:";
    void LoadFromResources<T>(string uri, Action<T> onCompletion) where T : UnityEngine.Object {
        string assetUri = uri.Substring(RESOURCE_URI_PROTOCOL.Length);

        var req = Resources.LoadAsync<T>(assetUri);
        Global.After(req, () => {
            onCompletion(req.asset as T);
        });
    }

    public void FetchBytes(string uri, Action<byte[]> onCompletion)
    {
        if (IsResourceUri(uri)) {
            LoadFromResources<TextAsset>(uri, (TextAsset asset) => {
                onCompletion(asset ? asset.bytes : null);
            });
        } else {
            FetchBytes(GetHashFromUri(uri), uri, onCompletion);
        }
    }

    public void FetchBytes(string filename, string uri, Action<byte[]> onCompletion)
    {
        FetchToCache(filename, uri, 0, 0, (http, useCached) => {
            if (useCached) {
                Persist.ReadAllBytesAsync(GetPath(filename), onCompletion, encrypted);
            } else if (http != null) {
                onCompletion(http.bytes);
            } else {
                onCompletion(null);
            }
        });
    }

    public void FetchBytes(string filename, string uri, int rangeStart, int rangeEnd, Action<byte[]> onCompletion)
    {
        if (filename == null) {
            filename = GetHashFromUri(uri);
        }
        FetchToCache(filename, uri, rangeStart, rangeEnd, (http, useCached) => {
            int start = rangeStart;
            int end = rangeEnd;

            if (useCached) {
                if (rangeStart == 0 && rangeEnd == 0) {
                    Persist.ReadAllBytesAsync(GetPath(filename), onCompletion, encrypted);
                } else if (filesDict[filename].TryConvertRange(ref start, ref end)) {
                    Persist.ReadByteRangeAsync(GetPath(filename), start, end - start + 1, onCompletion);
                } else {
                    onCompletion(null);
                }
            } else if (http != null && http.bytes != null) {
                if (rangeStart == 0 && rangeEnd == 0 || http.response.StatusCode == System.Net.HttpStatusCode.PartialContent) {
                    onCompletion(http.bytes);
                } else {
                    byte[] data = null;

                    // This would be PartialContent if we updated partial info correctly in TryStoreCacheInfo.
                    if ((GetFileInfo(filename) ?? new CacheFileInfo(filename) { length = http.bytes.Length }).TryConvertRange(ref start, ref end)) {
                        data = new byte[end - start + 1];
                        Array.ConstrainedCopy(http.bytes, start, data, 0, data.Length);
                    }
                    onCompletion(data);
                }
            } else {
                onCompletion(null);
            }
        });
    }

    public void FetchText(string uri, Action<string> onCompletion)
    {
        if (IsResourceUri(uri)) {
            LoadFromResources<TextAsset>(uri, (TextAsset asset) => {
                onCompletion(asset ? asset.text : null);
            });
        } else {
            FetchText(GetHashFromUri(uri), uri, onCompletion);
        }
    }

    public void FetchText(string filename, string uri, Action<string> onCompletion)
    {
        FetchToCache(filename, uri, 0, 0, (http, useCached) => {
            if (useCached) {
                Persist.ReadAllTextAsync(GetPath(filename), onCompletion, encrypted);
            } else if (http != null) {
                onCompletion(http.text);
            } else {
                onCompletion(null);
            }
        });
    }

    public void FetchCachedText(string filename, Action<string> onCompletion)
    {
        CacheFileInfo cfi;
        if (filesDict.TryGetValue(filename, out cfi) && cfi.CanSatisfyRange(0, 0)) {
            Persist.ReadAllTextAsync(GetPath(filename), onCompletion, encrypted);
        } else {
            onCompletion(null);
        }
    }

    public void FetchSprite(string uri, Action<Sprite> onCompletion)
    {
        if (IsResourceUri(uri)) {
            LoadFromResources<Sprite>(uri, onCompletion);
        } else {
            FetchSprite(GetHashFromUri(uri), uri, onCompletion);
        }
    }

    Dictionary<string, WeakReference> textureCache = new Dictionary<string, WeakReference>();

    public void FetchSprite(string filename, string uri, Action<Sprite> onCompletion)
    {
        System.WeakReference rt = null;
        if (textureCache.TryGetValue(uri, out rt)) {
            var texture = rt.Target as Texture2D;

            if (texture == null) {
                textureCache.Remove(uri);
            } else {
                onCompletion(CreateSprite(texture));
                return;
            }
        }

        FetchBytes(filename, uri, (bytes) => {
            if (bytes == null) {
                onCompletion(null);
                return;
            }

            var tex = new Texture2D(2, 2);
            tex.LoadImage(bytes);
            textureCache[uri] = new WeakReference(tex, false);

            onCompletion(CreateSprite(tex));
        });
    }

    public static Sprite LoadSprite(byte[] bytes) {
        var tex = new Texture2D(2, 2);
        tex.LoadImage(bytes);

        return CreateSprite(tex);
    }

    public static Sprite CreateSprite(Texture2D tex) {
        var rect = new Rect(0, 0, tex.width, tex.height);
        var pivot = Vector2.zero;
        return Sprite.Create(tex, rect, pivot);
    }
}
