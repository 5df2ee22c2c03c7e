// Stand-in for the game's replay-sharing server (a game server, not rebuilt), written from its callers in src/:
// GameOverScreen.ShareReplayCo (init, upload, confirm), ChallengeScreen (a replay's meta, then its bytes through
// DownloadCache) and DraranorHttp. An HttpListener on loopback only; replays are kept in memory.
//   GET  <prefix>            init: {"upload", "onUploaded", "onError"} addresses
//   POST <prefix>upload      the replay's bytes; answers {"id"}; refuses what is not a replay
//   POST <prefix>confirm     the upload's answer; answers {"url": "failybrakes://replay/<id>"}
//   POST <prefix>error       the client's upload error, printed
//   GET  <prefix><id>        the replay's meta (from its header): _id, data, score, theme, vehicle, driver, costume
//   GET  <prefix><id>/data   the replay's bytes, with Date, Last-Modified, ETag, Cache-Control, Range and 304
// Run: dotnet run --project stubs/ReplayServer [-- http://127.0.0.1:8097/replays/]
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Threading;

public class ReplayServer : IDisposable
{
    public const string DefaultPrefix = "http://127.0.0.1:8097/replays/";
    const uint MagicNonce = 0xF017FAFF;
    const int HeaderLength = 24;

    class Replay
    {
        public byte[] data;
        public DateTime uploaded;
        public bool confirmed;
    }

    readonly HttpListener listener = new HttpListener();
    readonly ConcurrentDictionary<string, Replay> replays = new ConcurrentDictionary<string, Replay>();
    static int nextId;  // ids stay unique across servers started in one process, as a real server's would

    public string Prefix { get; private set; }

    public ReplayServer(string prefix = DefaultPrefix)
    {
        Uri uri = new Uri(prefix);
        if (!uri.IsLoopback)
            throw new ArgumentException("the replay server stand-in listens on loopback only: " + prefix);
        Prefix = prefix.EndsWith("/") ? prefix : prefix + "/";
        listener.Prefixes.Add(Prefix);
        listener.Start();
        new Thread(Serve) { IsBackground = true, Name = "ReplayServer" }.Start();
    }

    public int Count { get { return replays.Count; } }

    public void Dispose()
    {
        listener.Close();
    }

    void Serve()
    {
        while (listener.IsListening)
        {
            HttpListenerContext context;
            try { context = listener.GetContext(); }
            catch (Exception) { return; }
            ThreadPool.QueueUserWorkItem(_ => Answer(context));
        }
    }

    void Answer(HttpListenerContext context)
    {
        HttpListenerRequest request = context.Request;
        HttpListenerResponse response = context.Response;
        try
        {
            string path = request.Url.AbsolutePath.Substring(new Uri(Prefix).AbsolutePath.Length).Trim('/');
            Console.WriteLine("ReplayServer: " + request.HttpMethod + " /" + path);
            if (request.HttpMethod == "GET" && path == "")
                Json(response, 200, new Dictionary<string, object> {
                    { "upload", Prefix + "upload" }, { "onUploaded", Prefix + "confirm" }, { "onError", Prefix + "error" } });
            else if (request.HttpMethod == "POST" && path == "upload")
                Upload(response, ReadBody(request));
            else if (request.HttpMethod == "POST" && path == "confirm")
                Confirm(response, Encoding.UTF8.GetString(ReadBody(request)));
            else if (request.HttpMethod == "POST" && path == "error")
            {
                Console.WriteLine("ReplayServer: client reports: " + Encoding.UTF8.GetString(ReadBody(request)));
                Json(response, 200, new Dictionary<string, object>());
            }
            else if (request.HttpMethod == "GET" && path.EndsWith("/data") && replays.TryGetValue(path.Substring(0, path.Length - 5), out Replay replay) && replay.confirmed)
                Data(request, response, replay);
            else if (request.HttpMethod == "GET" && replays.TryGetValue(path, out replay) && replay.confirmed)
                Meta(response, path, replay);
            else
                Json(response, 404, new Dictionary<string, object> { { "error", "not found" } });
        }
        catch (Exception e)
        {
            Console.WriteLine("ReplayServer: " + e.Message);
            try { Json(response, 500, new Dictionary<string, object> { { "error", e.Message } }); } catch (Exception) { }
        }
    }

    static byte[] ReadBody(HttpListenerRequest request)
    {
        using (MemoryStream body = new MemoryStream())
        {
            request.InputStream.CopyTo(body);
            return body.ToArray();
        }
    }

    void Upload(HttpListenerResponse response, byte[] data)
    {
        if (data.Length < HeaderLength || BitConverter.ToUInt32(data, 0) != MagicNonce)
        {
            Json(response, 400, new Dictionary<string, object> { { "error", "not a replay" } });
            return;
        }
        string id = "r" + Interlocked.Increment(ref nextId).ToString("D4", CultureInfo.InvariantCulture);
        replays[id] = new Replay { data = data, uploaded = DateTime.UtcNow };
        Json(response, 200, new Dictionary<string, object> { { "id", id } });
    }

    void Confirm(HttpListenerResponse response, string uploadAnswer)
    {
        string id = null;
        try { id = JsonDocument.Parse(uploadAnswer).RootElement.GetProperty("id").GetString(); }
        catch (Exception) { }
        if (id == null || !replays.TryGetValue(id, out Replay replay))
        {
            Json(response, 200, new Dictionary<string, object> { { "error", "Error validating upload." } });
            return;
        }
        replay.confirmed = true;
        Json(response, 200, new Dictionary<string, object> { { "url", "failybrakes://replay/" + id } });
    }

    void Meta(HttpListenerResponse response, string id, Replay replay)
    {
        // The header as BrakesReplay.SaveHeader writes it: magic, version major/minor, time, distance, ids
        byte[] d = replay.data;
        Json(response, 200, new Dictionary<string, object> {
            { "_id", id },
            { "data", Prefix + id + "/data" },
            { "score", (long)(BitConverter.ToSingle(d, 12) * 1000f) },
            { "vehicle", BitConverter.ToUInt16(d, 16) },
            { "driver", BitConverter.ToUInt16(d, 18) },
            { "costume", BitConverter.ToUInt16(d, 20) },
            { "theme", BitConverter.ToInt16(d, 22) } });
    }

    static void Data(HttpListenerRequest request, HttpListenerResponse response, Replay replay)
    {
        string etag = "\"" + replay.data.Length.ToString(CultureInfo.InvariantCulture) + "-" + replay.uploaded.Ticks.ToString(CultureInfo.InvariantCulture) + "\"";
        response.ContentType = "application/binary";
        response.Headers["ETag"] = etag;
        response.Headers["Last-Modified"] = replay.uploaded.ToString("r", CultureInfo.InvariantCulture);
        response.Headers["Cache-Control"] = "public, max-age=31536000, immutable";
        if (request.Headers["If-None-Match"] == etag)
        {
            response.StatusCode = 304;
            response.Close();
            return;
        }

        int start = 0, end = replay.data.Length - 1;
        string range = request.Headers["Range"];
        if (range != null && range.StartsWith("bytes="))
        {
            string[] parts = range.Substring(6).Split('-');
            start = int.Parse(parts[0], CultureInfo.InvariantCulture);
            if (parts.Length > 1 && parts[1] != "")
                end = Math.Min(end, int.Parse(parts[1], CultureInfo.InvariantCulture));
            response.StatusCode = 206;
            response.Headers["Content-Range"] = "bytes " + start + "-" + end + "/" + replay.data.Length;
        }
        response.ContentLength64 = end - start + 1;
        response.OutputStream.Write(replay.data, start, end - start + 1);
        response.Close();
    }

    static void Json(HttpListenerResponse response, int status, Dictionary<string, object> body)
    {
        byte[] bytes = Encoding.UTF8.GetBytes(JsonSerializer.Serialize(body));
        response.StatusCode = status;
        response.ContentType = "application/json";
        response.ContentLength64 = bytes.Length;
        response.OutputStream.Write(bytes, 0, bytes.Length);
        response.Close();
    }

    public static void Main(string[] args)
    {
        using (ReplayServer server = new ReplayServer(args.Length > 0 ? args[0] : DefaultPrefix))
        {
            Console.WriteLine("ReplayServer: listening on " + server.Prefix + " (Ctrl+C to stop)");
            ManualResetEvent stop = new ManualResetEvent(false);
            Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };
            stop.WaitOne();
        }
    }
}
