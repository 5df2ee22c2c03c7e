/*
 * Exercises the game's persistence from the outside. Progress is set on the static GameData, saved
 * and loaded back. Damaged or foreign save files are written by hand to see how Load responds.
 * FileCache and DownloadCache are driven against real folders and a local HTTP server. The
 * constructor clears GameData's remembered save path and the session stats, so every test looks
 * the folder up again and starts its counters afresh. Download tests pump EngineLoop.Step until
 * the cache's callback runs, because fetches finish only as frames advance.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using UnityEngine;
using Xunit;

// J13: progress is saved and loaded through Persist, with a backup; the caches keep their files through it too.
public class SaveTests : GameTest
{
    /// <summary>
    /// Base path without an extension; the tests append ".dat" to reach the main save file.
    /// </summary>
    string SavePath { get { return Path.Combine(Application.persistentDataPath, "savegame"); } }

    public SaveTests()
    {
        // The save folder is asked of the device once per run; each test has its own device folder.
        typeof(GameData).GetField("androidSavePath", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        // Session counters start from zero here, so what ApplySessionStats folds in comes only
        // from this test's PlayAndSave calls.
        GameData.ResetSessionStats();
    }

    /// <summary>
    /// Puts one run's numbers into the session fields and folds them into progress. It then unlocks
    /// and equips a vehicle and a costume (costume slot 0) and requires Save to succeed.
    /// </summary>
    static void PlayAndSave(int coins, int vehicle, int costume)
    {
        GameData.coinsCollected = coins;
        GameData.travelledDistance = 321.5f;
        GameData.thrownDistance = 42.25f;
        GameData.carFlips = 3;
        GameData.treesHit = 7;
        GameData.ApplySessionStats();
        GameData.SetVehicleUnlocked(vehicle);
        GameData.SetVehicle(vehicle);
        GameData.SetCostumeUnlocked(costume);
        GameData.SetCostume(0, costume);
        Assert.True(GameData.Save());
    }

    [Fact]
    public void ProgressSurvivesARestart()
    {
        // A fresh device folder holds no save, so Load returns false and the game counts as new.
        Assert.False(GameData.Load());
        Assert.True(GameData.IsNewSaveGame());
        GameData.AddPresentCoins(50);
        GameData.SpendCoinsOnPrize(20);
        PlayAndSave(35, 5, 9);

        // Landed in the app's files folder through the Android device, and is not plain data.
        byte[] raw = File.ReadAllBytes(SavePath + ".dat");
        // Read as a little-endian uint, the first four bytes must differ from the header value the
        // refusal theory below writes for this game's saves.
        Assert.NotEqual(0xD0D0FA17u, BitConverter.ToUInt32(raw, 0));

        Assert.True(GameData.Load());
        Assert.False(GameData.IsNewSaveGame());
        // 50 present coins, minus 20 spent on a prize, plus 35 collected in the run, gives 65.
        Assert.Equal(65, GameData.GetTotalCoinCount());
        Assert.True(GameData.GetVehicleUnlocked(5));
        Assert.Equal(5, GameData.GetVehicle());
        Assert.True(GameData.GetCostumeUnlocked(9));
        Assert.Equal(9, GameData.GetCostume(0));
        Assert.Equal(321.5f, GameData.GetTravelledDistanceMax());
        Assert.Equal(42.25f, GameData.GetThrownDistanceMax());
        Assert.Equal(3, GameData.GetCarFlipsTotal());
        Assert.Equal(7, GameData.GetTreesHitTotal());
    }

    [Fact]
    public void BrokenSaveFallsBackToTheBackup()
    {
        // Loading first points GameData at this test's empty folder before anything is saved.
        GameData.Load();
        PlayAndSave(10, 4, 6);
        // The second save leaves the first one's data in the backup: vehicle 4 there, vehicle 8
        // only in the main file.
        PlayAndSave(10, 8, 12);
        byte[] broken = File.ReadAllBytes(SavePath + ".dat");
        // Halving the file makes it unreadable, so Load has to notice and read the backup instead.
        Array.Resize(ref broken, broken.Length / 2);
        File.WriteAllBytes(SavePath + ".dat", broken);

        Assert.True(GameData.Load());
        Assert.Equal(10, GameData.GetTotalCoinCount());
        Assert.Equal(4, GameData.GetVehicle());
        // Vehicle 8 was unlocked only by the second save, so its absence shows the loaded values
        // came from the backup.
        Assert.False(GameData.GetVehicleUnlocked(8));
    }

    [Theory]
    [InlineData(0xDEADBEEFu, 0, 12)]
    [InlineData(0xD0D0FA17u, 1, 0)]
    [InlineData(0xD0D0FA17u, 0, 13)]
    public void SaveOfAnotherGameOrVersionIsRefused(uint magic, int major, int minor)
    {
        GameData.Load();
        PlayAndSave(10, 4, 6);
        // Written through Persist with encryption, like a real save, so only the header differs:
        // the leading uint, two ushort version parts, then 200 zero bytes.
        Persist.SaveDataToPath(SavePath + ".dat", s =>
        {
            var w = new BinaryWriter(s);
            w.Write(magic);
            w.Write((ushort)major);
            w.Write((ushort)minor);
            w.Write(new byte[200]);
            w.Flush();
        }, encrypt: true);

        // A refused file makes Load return false and leaves progress as for a new game: no coins,
        // vehicle 4 locked.
        Assert.False(GameData.Load());
        Assert.True(GameData.IsNewSaveGame());
        Assert.Equal(0, GameData.GetTotalCoinCount());
        Assert.False(GameData.GetVehicleUnlocked(4));
    }

    [Fact]
    public void FileCacheStoresPlainFilesAndDropsOtherVersions()
    {
        // Files of this cache live under temporaryCachePath/lightbake/1 and are stored as written,
        // which the raw read below checks.
        var cache = new FileCache("lightbake", "1");
        cache.Store("desert.vfm", s => s.Write(new byte[] { 1, 2, 3 }, 0, 3));
        byte[] read = null;
        Assert.True(cache.Load("desert.vfm", s => { read = new BinaryReader(s).ReadBytes((int)s.Length); return true; }));
        Assert.Equal(new byte[] { 1, 2, 3 }, read);
        Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(Path.Combine(Application.temporaryCachePath, "lightbake", "1", "desert.vfm")));
        // A name never stored makes Load return false.
        Assert.False(cache.Load("snow.vfm", s => true));

        // A cache made for version "2" deletes the folder of version "1". A cache made with no
        // version deletes the whole folder of its name, including the stray "old" folder.
        new FileCache("lightbake", "2");
        Assert.False(Directory.Exists(Path.Combine(Application.temporaryCachePath, "lightbake", "1")));
        Directory.CreateDirectory(Path.Combine(Application.temporaryCachePath, "skybake", "old"));
        new FileCache("skybake");
        Assert.False(Directory.Exists(Path.Combine(Application.temporaryCachePath, "skybake")));
    }

    [Fact]
    public void DownloadCacheServesADownloadAgainFromDisk()
    {
        new GameObject("Global").AddComponent<Global>();
        // Port 0 makes the system choose a free port. The listener is stopped at once so
        // HttpListener can take that port.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();

        byte[] image = new byte[300];
        new System.Random(7).NextBytes(image);
        int requests = 0;
        using (var server = new HttpListener())
        {
            server.Prefixes.Add("http://127.0.0.1:" + port + "/");
            server.Start();
            // Serve answers one request and then calls BeginGetContext again to accept the next.
            // Once the listener is disposed, EndGetContext throws and the chain ends.
            server.BeginGetContext(Serve, null);
            void Serve(IAsyncResult ar)
            {
                HttpListenerContext c;
                try { c = server.EndGetContext(ar); } catch (Exception) { return; }
                // Counts every request that reaches the server; an unchanged count proves an
                // answer came from disk.
                requests++;
                c.Response.ContentType = "image/png";
                if (c.Request.RawUrl != "/chunked.png")   // that one: no length, sent in chunks, not to be cached
                {
                    // Only these answers get a lifetime and a known length; "/chunked.png" goes
                    // out with neither.
                    c.Response.Headers.Add("Cache-Control", "public, max-age=3600");
                    c.Response.ContentLength64 = image.Length;
                }
                c.Response.OutputStream.Write(image, 0, image.Length);
                c.Response.Close();
                server.BeginGetContext(Serve, null);
            }

            string uri = "http://127.0.0.1:" + port + "/flag.png";
            // The third constructor argument is how many files the cache may keep, as the pruning
            // test below shows.
            Assert.Equal(image, Fetch(new DownloadCache("images", false, 100, false), uri));
            Assert.Equal(1, requests);

            // A new cache over the same folder, as after a restart: served from disk, no second request.
            var again = new DownloadCache("images", false, 100, false);
            // The new instance finds the stored file when it is constructed, before any fetch.
            Assert.Equal(1, again.FileCount);
            Assert.Equal(image, Fetch(again, uri));
            Assert.Equal(1, requests);

            // Removed with its meta file; a body of unknown length read whole; a range of an uncached answer.
            again.RemoveFile(Assert.Single(again.FileNames));
            // The folder is empty afterwards, so the meta file went with the body.
            Assert.Empty(Directory.GetFiles(again.cachePath));
            uri = "http://127.0.0.1:" + port + "/chunked.png";
            Assert.Equal(image, Fetch(again, uri));
            // The range 10 to 19 is inclusive, so it yields the ten bytes image[10..20].
            Assert.Equal(image[10..20], Fetch(again, uri, 10, 19));

            // The same picture asked for twice before it arrives: both get it.
            Sprite first = null, second = null;
            again.FetchSprite(uri, s => first = s);
            again.FetchSprite(uri, s => second = s);
            // Up to 5000 steps with 1 ms pauses, stopping once the second caller's callback has
            // run.
            for (int i = 0; i < 5000 && second == null; i++)
            {
                EngineLoop.Step();
                System.Threading.Thread.Sleep(1);
            }
            Assert.NotNull(first);
            Assert.NotNull(second);
        }
    }

    [Fact]
    public void DownloadCacheWithLessRoomDropsTheOldestFiles()
    {
        // Room for ten files, so all three copies are kept at first.
        var cache = new DownloadCache("replays", false, 10, false);
        string origin = Path.Combine(deviceFolder, "replay");
        File.WriteAllBytes(origin, new byte[] { 1, 2, 3 });
        foreach (string name in new[] { "a", "b", "c" })
            cache.CopyFrom(name, origin);
        // "a" gets the oldest access time; "b" and "c" share a later one.
        File.SetLastAccessTimeUtc(cache.GetPath("a"), new DateTime(2020, 1, 1));
        File.SetLastAccessTimeUtc(cache.GetPath("b"), new DateTime(2021, 1, 1));
        File.SetLastAccessTimeUtc(cache.GetPath("c"), new DateTime(2021, 1, 1));

        // After a restart with room for two: the least recently used goes, the others stay usable.
        var again = new DownloadCache("replays", false, 2, false);
        Assert.Equal(new[] { "b", "c" }, again.FileNames.OrderBy(n => n));
        again.SetFileUsed("b");
        Assert.Equal(2, again.FileCount);
    }

    /// <summary>
    /// Start and end both 0 fetch the whole body; any other pair uses the ranged overload with a
    /// null first argument. Frames are pumped for up to 10 seconds, and Assert.True(done) makes a
    /// stalled fetch fail instead of returning null.
    /// </summary>
    static byte[] Fetch(DownloadCache cache, string uri, int start = 0, int end = 0)
    {
        byte[] result = null;
        bool done = false;
        if (start == 0 && end == 0)
            cache.FetchBytes(uri, bytes => { result = bytes; done = true; });
        else
            cache.FetchBytes(null, uri, start, end, bytes => { result = bytes; done = true; });
        var clock = Stopwatch.StartNew();
        while (!done && clock.Elapsed.TotalSeconds < 10)
        {
            EngineLoop.Step();
            System.Threading.Thread.Sleep(1);
        }
        Assert.True(done);
        return result;
    }
}
