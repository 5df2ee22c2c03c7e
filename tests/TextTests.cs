/*
 * Checks translated texts and server messages on a fresh player from GameTest. Each test starts
 * and ends with FreshStart, which uses reflection to clear Translation's and XPromo's private
 * static singletons and Translation's cached save path. The next access then builds them again
 * from the current language and device folder. The message tests parse JSON actions and invoke
 * them. The promotion tests answer the image request from an HttpListener on the loopback address
 * and step the engine loop until the download has been handled.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// J24: texts from the translation tables in the device's language, English otherwise, a newer cached table on top.
// J25 (messages): a parsed message's actions add notifications and set up the cross-promotion.
public class TextTests : GameTest
{
    const BindingFlags Hidden = BindingFlags.NonPublic | BindingFlags.Static;

    public TextTests()
    {
        FreshStart();
        new GameObject("Global").AddComponent<Global>();
    }

    public override void Dispose()
    {
        FreshStart();
        base.Dispose();
    }

    // The table, the device folder and the promotion are each set up once per start of the app.
    static void FreshStart()
    {
        // Nulling the instance makes the next Translation access build a new table, which picks
        // the language again from the current device settings.
        typeof(Translation).GetField("_instance", Hidden).SetValue(null, null);
        // The cached save path is cleared too, because it would otherwise still point into the
        // previous test's device folder.
        typeof(Translation).GetField("androidSavePath", Hidden).SetValue(null, null);
        typeof(XPromo).GetField("_instance", Hidden).SetValue(null, null);
    }

    [Fact]
    public void TextsComeInThePlayersLanguage()
    {
        // a Chinese machine: the device starts in its language
        CultureInfo machine = CultureInfo.CurrentCulture;
        CultureInfo.CurrentCulture = new CultureInfo("zh-CN");
        // Only Reset runs under the Chinese culture, and the machine's culture is restored at
        // once, so only the device's language setting carries the change.
        try { EngineLoop.Reset(); }
        finally { CultureInfo.CurrentCulture = machine; }
        new GameObject("Global").AddComponent<Global>();

        Assert.Equal("zh-CN", Translation.Language);
        Assert.Equal("确定", Translation.Get("popup.okay"));
        Assert.Equal("复活？", Translation.Get("gameoverscreen.revive"));
        Assert.Equal("12米 / 100米", Translation.Format("missions.rankingdistance", 12, 100));
        Assert.Equal("取消", Translation.Str("t9n:popup.cancel"));
        // A string without the t9n: prefix comes back unchanged instead of being looked up.
        Assert.Equal("Faily", Translation.Str("Faily"));

        var label = new GameObject("Label");
        // The component is added while the object is inactive, so its key is set before the
        // TranslationText starts; the text is filled in only when the object is switched on.
        label.SetActive(false);
        Text text = label.AddComponent<Text>();
        label.AddComponent<TranslationText>().key = "trialscreen.trialthiscar";
        label.SetActive(true);
        Assert.Equal("试驾这辆车！", text.text);

        Assert.Matches("^(AF|AN|AS|EU|NA|OC|SA)$", DraranorLocale.GetContinentCode());
        // A country code that is absent from the continent table yields "--" instead of an error.
        Assert.Equal("--", DraranorLocale.GetContinentCode("XK"));   // a code newer than the table
    }

    [Fact]
    public void EveryListedLanguageHasItsOwnTextsAndNames()
    {
        // Collects every key of the three English tables, minus the one key that the loop below
        // does not require to have text.
        string[] keys = new[] { "Common/Translation/en", Global.ResourceRoot + "/Translation/en", "Common/Translation/Online/en" }
            .SelectMany(path => JsonDocument.Parse(Resources.Load<TextAsset>(path).text).RootElement.EnumerateObject().Select(p => p.Name))
            .Where(key => key != "onlinereplays.None").ToArray();
        // BrakesGlobal is used here instead of Global so that the online table is loaded too.
        new GameObject("Global").AddComponent<BrakesGlobal>();    // the game's Global adds the "Online" table
        foreach (SystemLanguage language in Enum.GetValues<SystemLanguage>().Where(l => l != SystemLanguage.Unknown))
        {
            // The table is dropped before each language, so it is rebuilt for that language
            // instead of keeping the first one loaded.
            FreshStart();
            Application.systemLanguage = language;
            // An empty string counts as a missing text, for any key, costume label or theme name
            // in that language.
            Assert.All(keys, key => Assert.NotEqual("", Translation.Get(key)));
            Assert.All(CostumeInfoSet.instance.data, costume => Assert.NotEqual("", costume.label));
            Assert.All(ThemeInfoSet.instance.data, theme => Assert.NotEqual("", Translation.Get(theme.themeUIname)));
            if (language != SystemLanguage.English)
                Assert.NotEqual("Revive?", Translation.Get("gameoverscreen.revive"));
        }

        FreshStart();
        Application.systemLanguage = SystemLanguage.German;
        Assert.Equal("de", Translation.Language);
        Assert.Equal("Wiederbeleben?", Translation.Get("gameoverscreen.revive"));
        Assert.Equal("Klassischer Phil", CostumeInfoSet.instance.data[0].label);
    }

    [Fact]
    public void ALanguageWithoutTextsGetsEnglish()
    {
        Application.systemLanguage = SystemLanguage.Unknown;

        Assert.Equal("en", Translation.Language);
        Assert.Equal("OK", Translation.Get("popup.okay"));
        Assert.Equal("Best: 812m", Translation.Format("gameoverscreen.best", 812));
    }

    [Theory]
    [InlineData("9.9", "好的", true)]    // newer than the app (1.0): its texts win
    [InlineData("0.9", "确定", false)]   // older: deleted, the shipped texts stay
    public void ACachedTableCountsOnlyWhenNewer(string version, string okay, bool kept)
    {
        Application.systemLanguage = SystemLanguage.ChineseSimplified;
        // Cached tables sit under the device folder as translations, then the language, then a
        // file named by its version; that version is compared with the app's.
        string dir = Path.Combine(Application.persistentDataPath, "translations", "zh-CN");
        Directory.CreateDirectory(dir);
        string file = Path.Combine(dir, version + ".json");
        // The cached table holds only popup.okay, so every other key must still come from the
        // shipped table beneath it.
        File.WriteAllText(file, "{\"popup.okay\": \"好的\"}");

        Assert.Equal(okay, Translation.Get("popup.okay"));
        Assert.Equal("取消", Translation.Get("popup.cancel"));
        // Loading the table deletes an older cached file and keeps a newer one for later starts.
        Assert.Equal(kept, File.Exists(file));
    }

    [Fact]
    public void AMessageAddsAndRemovesANotification()
    {
        DraranorMessages.Notification added = null;
        Action<DraranorMessages.Notification> onAdded = n => added = n;
        // The handler is subscribed for this test only; the finally block removes it from the
        // static event even if parsing throws.
        DraranorMessages.notificationAdded += onAdded;
        try
        {
            DraranorMessages.Message.Parse("{\"actions\": [{\"type\": \"notification.add\", \"id\": \"NEW_CAR\", "
                + "\"title\": \"t9n:trialscreen.trialthiscar\", \"persist\": true, "
                + "\"onTap\": {\"type\": \"link\", \"URL\": \"https://example.com/newcar\"}}]}").InvokeActions();
        }
        finally
        {
            DraranorMessages.notificationAdded -= onAdded;
        }

        Assert.Same(added, DraranorMessages.GetNotification("NEW_CAR"));
        Assert.Equal("Try this car!", added.GetTitle());
        Assert.True(added.persist);
        added.onTap();
        Assert.Equal("https://example.com/newcar", Application.OpenedUrls.Last());

        DraranorMessages.Message.Parse("{\"actions\": [{\"type\": \"notification.remove\", \"id\": \"NEW_CAR\"}]}").InvokeActions();
        Assert.DoesNotContain(DraranorMessages.GetNotifications(), n => n.id == "NEW_CAR");
    }

    // A server on this machine that answers one request with the given status and body.
    static Task ServeOnce(HttpListener server, int status, byte[] body, out string prefix)
    {
        // Binding to port 0 lets the system choose a free port; that listener is stopped, and its
        // port number is reused in the HttpListener prefix.
        var port = new TcpListener(IPAddress.Loopback, 0);
        port.Start();
        prefix = "http://127.0.0.1:" + ((IPEndPoint)port.LocalEndpoint).Port + "/";
        port.Stop();
        server.Prefixes.Add(prefix);
        server.Start();
        // GetContext blocks until a request arrives, so the one reply is sent on a worker task,
        // which ends after that single response.
        return Task.Run(() =>
        {
            HttpListenerContext c = server.GetContext();
            c.Response.StatusCode = status;
            c.Response.OutputStream.Write(body, 0, body.Length);
            c.Response.Close();
        });
    }

    [Fact]
    public void AnXPromoMessageSetsUpThePromotion()
    {
        // The promotion's image on a server on this machine: a PNG header for a 4 x 2 image is all the engine reads.
        byte[] png = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A, 0, 0, 0, 13, 0x49, 0x48, 0x44, 0x52, 0, 0, 0, 4, 0, 0, 0, 2, 8, 6, 0, 0, 0 };
        using var server = new HttpListener();
        ServeOnce(server, 200, png, out string prefix);

        DraranorMessages.Message.Parse("{\"actions\": [{\"type\": \"xPromo\", \"xPromotionURL\": \"https://example.com/failyrider\", "
            + "\"xPromoGame\": \"FAILY RIDER\", \"xPromoStudio\": \"Draranor Games\", \"xPromoCustomMessage\": \"Ride on!\", "
            + "\"xPromoImageURL\": \"" + prefix + "promo.png\"}]}").InvokeActions();

        Assert.Equal("https://example.com/failyrider", XPromo.instance.xPromotionURL);
        Assert.Equal("FAILY RIDER", XPromo.instance.xPromoGame);
        Assert.Equal("Ride on!", XPromo.instance.xPromoCustomMessage);
        // Steps the loop at most 500 times with 10 ms sleeps, which gives the download and the
        // sprite creation about five seconds to finish.
        for (int i = 0; i < 500 && XPromo.instance.xPromoSprite == null; i++)
        {
            EngineLoop.Step();
            Thread.Sleep(10);
        }
        Assert.Equal(4, XPromo.instance.xPromoSprite.texture.width);

        // Kept for the next start of the app, image and all.
        FreshStart();
        Assert.Equal("FAILY RIDER", XPromo.instance.xPromoGame);
        Assert.NotNull(XPromo.instance.xPromoSprite);

        // A later promotion with no image of its own is set up, kept and read back at the next start.
        DraranorMessages.Message.Parse("{\"actions\": [{\"type\": \"xPromo\", \"xPromoGame\": \"FAILY BIKES\"}]}").InvokeActions();
        FreshStart();
        Assert.Equal("FAILY BIKES", XPromo.instance.xPromoGame);
    }

    [Fact]
    public void AnXPromoImageTheServerCannotFindIsNotKept()
    {
        using var server = new HttpListener();
        Task served = ServeOnce(server, 404, new byte[] { 1, 2, 3 }, out string prefix);

        DraranorMessages.Message.Parse("{\"actions\": [{\"type\": \"xPromo\", \"xPromoImageURL\": \"" + prefix + "promo.png\"}]}").InvokeActions();
        // Steps continue until the server has answered, then 50 more, capped at 1000 in all, so
        // the failed download has time to be handled before the checks.
        for (int i = 0, after = 0; i < 1000 && after < 50; i++, after += served.IsCompleted ? 1 : 0)
        {
            EngineLoop.Step();
            Thread.Sleep(10);
        }

        // A 404 answer leaves nothing written at the promotion's path plus "image".
        Assert.False(File.Exists(XPromo.instance.GetPath() + "image"));
        Assert.Null(XPromo.instance.xPromoSprite);
    }
}
