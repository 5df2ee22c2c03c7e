/*
 * Drives the mission, rank, achievement and leaderboard code through whole app starts and whole
 * rounds. StartApp clears the static hooks, save path and translation singleton left by a previous
 * start, then loads the save. StartCompass sets up the compass wrapper and records mission and
 * rank ids as GameServices raises them. PlayRound replays one run's stat calls and steps the
 * engine once. For the restart cases, EngineLoop.Reset runs first, then StartApp, then
 * StartCompass, so progress can only come back from the missions file. Part builds any missing
 * child path, so the screens find their parts.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// J16: each run's stats counted by DraranorCompass/GameServices complete missions, grant coins and raise the rank;
// MissionScreen lists them. J17: achievements and leaderboard scores go through the Social stand-in, and the
// scores come back as markers on the road.
public class MissionTests : GameTest
{
    /// <summary>
    /// Flags for reaching private static fields, which are reset by reflection.
    /// </summary>
    const BindingFlags Hidden = BindingFlags.NonPublic | BindingFlags.Static;

    /// <summary>
    /// Mission ids, in the order the completion event raises them.
    /// </summary>
    readonly List<string> completed = new List<string>();
    readonly List<string> rankUps = new List<string>();

    /// <summary>
    /// Each test starts from a loaded save with no hooks left over from another test.
    /// </summary>
    public MissionTests()
    {
        StartApp();
    }

    // What a start of the app sets up: the hooks of the last start are gone, the save is loaded.
    static void StartApp()
    {
        // Event fields are read as plain delegate fields, so setting them to null drops every
        // subscriber of the last start. Without this, handlers would pile up and fire twice.
        foreach (string hook in new[] { "OnGrantDigitalProductItem", "OnServiceAvailabilityChanged", "onMissionComplete", "onRankUp" })
            typeof(GameServices).GetField(hook, Hidden).SetValue(null, null);
        DraranorCompass.onGrantDigitalProductItem = null;
        DraranorCompass.onGrantDigitalProductItemFinalize = null;
        DraranorCompass.onApplySessionStats = null;
        typeof(GameData).GetField("androidSavePath", Hidden).SetValue(null, null);
        // Clearing the singleton makes the translation be set up again on this start.
        typeof(Translation).GetField("_instance", Hidden).SetValue(null, null);
        GameData.ResetSessionStats();
        // Global is created before GameData.Load, the order this start-up keeps.
        new GameObject("Global").AddComponent<Global>();
        GameData.Load();
    }

    void StartCompass()
    {
        DraranorCompassWrapper.Setup();
        // Only the id is recorded; the title, description and image are ignored.
        GameServices.onMissionComplete += (id, title, desc, image) => completed.Add(id);
        GameServices.onRankUp += (id, title, desc, image) => rankUps.Add(id);
    }

    // One run as GameManager and GameOverScreen count it: start, the run's stats, end.
    static void PlayRound(float travelled, float thrown, int flips)
    {
        // ResetSessionStats after EndRound clears the stats, so the next round counts from zero.
        // The per-round test relies on that. The final Step lets work that waits for a frame run.
        DraranorCompass.StartRound();
        GameData.travelledDistance = travelled;
        GameData.thrownDistance = thrown;
        GameData.carFlips = flips;
        DraranorCompass.ApplySessionStats();
        DraranorCompass.EndRound();
        GameData.ResetSessionStats();
        EngineLoop.Step();
    }

    [Theory]
    [InlineData(1200f, "learner", 220, 265)]  // 20 + 50 + 50 mission coins, 100 for Learner; the flip pays 30 x 1.5
    [InlineData(6000f, "driver", 370, 430)]   // straight past Learner to Driver: only Driver's 250; the flip pays 30 x 2
    public void ARoundCompletesMissionsGrantsCoinsAndRanksUp(float travelled, string rank, int coins, int coinsAfterFlip)
    {
        StartCompass();
        PlayRound(travelled, 150f, 0);

        // 1200 m or 6000 m passes the 500 m drive, and 150 m thrown passes the 100 m fly. With no
        // flip, flip_1 is left.
        Assert.Equal(new[] { "first_run", "drive_500", "fly_100" }, completed);
        Assert.Equal(new[] { rank }, rankUps);
        Assert.Equal(coins, GameData.GetTotalCoinCount());
        // The round has written the mission progress to disk, and the restart reads it back.
        Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "user-missions.dat")));

        // After a restart the progress and the rank are back: nothing is completed twice, rewards follow the rank.
        EngineLoop.Reset();
        completed.Clear();
        rankUps.Clear();
        StartApp();
        StartCompass();
        PlayRound(travelled, 150f, 1);

        // Only the flip mission is new. The others and the rank come back from the file, so a
        // repeat of the same distance raises nothing.
        Assert.Equal(new[] { "flip_1" }, completed);
        Assert.Empty(rankUps);
        Assert.Equal(coinsAfterFlip, GameData.GetTotalCoinCount());
    }

    [Fact]
    public void PerRoundMissionsNeedItInOneRun()
    {
        StartCompass();
        // Two rounds of 300 m make 600 m in total, but drive_500 needs 500 m in one run, so it
        // stays open. 60 m thrown is also under 100. Only first_run pays its 20 coins.
        PlayRound(300f, 60f, 0);
        PlayRound(300f, 60f, 0);

        Assert.Equal(new[] { "first_run" }, completed);
        Assert.Equal(20, GameData.GetTotalCoinCount());
    }

    [Fact]
    public void AMissionsFileOfAnotherVersionStartsAFreshPlayer()
    {
        // Writes an encrypted missions file through the same Persist call the game uses, holding a
        // four-byte header and a version byte of 2. The loader does not take it as progress, so
        // first_run completes again.
        Persist.SaveDataToPath(Path.Combine(Application.persistentDataPath, "user-missions.dat"), s =>
        {
            var w = new BinaryWriter(s);
            w.Write(0xFA117800u);
            w.Write((byte)2);
            w.Flush();
        }, encrypt: true);
        StartCompass();
        PlayRound(300f, 60f, 0);

        Assert.Equal(new[] { "first_run" }, completed);
    }

    /// <summary>
    /// Walks a slash-separated path under root and creates each missing child. SetParent(false)
    /// keeps the child's local placement. The existing component is returned if there is one,
    /// otherwise one is added, so asking for the same path twice never adds duplicates.
    /// </summary>
    static T Part<T>(Transform root, string path) where T : Component
    {
        Transform t = root;
        foreach (string name in path.Split('/'))
        {
            Transform child = t.Find(name);
            if (child == null)
            {
                child = new GameObject(name).transform;
                child.SetParent(t, false);
            }
            t = child;
        }
        T c = t.GetComponent<T>();
        return c != null ? c : t.gameObject.AddComponent<T>();
    }

    [Fact]
    public void MissionScreenListsMissionsAndRanks()
    {
        StartCompass();
        PlayRound(1200f, 150f, 0);

        // The HUD with the missions screen, as the main scene holds them.
        var hud = new GameObject("HUD");
        // The HUD stays inactive while it is built, so HUDManager and MissionScreen start only
        // once activated at 343, when all their parts exist.
        hud.SetActive(false);
        hud.AddComponent<HUDManager>();
        Transform screen = Part<Transform>(hud.transform, "Missions");
        screen.gameObject.SetActive(false);
        foreach (string button in new[] { "Back", "ViewRanks" })
            Part<Button>(screen, button);
        Part<Text>(screen, "RankInfo/ProgressBar/Color/Fill/Text");
        Part<Image>(screen, "RankInfo/ProgressBar/Color/Fill");
        Part<Text>(screen, "RankInfo/Title");
        Part<Image>(screen, "RankInfo/Badge");
        Transform ranks = Part<PopupDialog>(screen, "RankPopup").transform;
        foreach (string text in new[] { "Info/Name", "Info/Goal", "Rewards/Text" })
            Part<Text>(ranks, "Dialog/Items/Viewport/Content/Stub/" + text);
        Part<Image>(ranks, "Dialog/Items/Viewport/Content/Stub/Info/Badge");
        Part<Transform>(ranks, "Dialog/Items/Viewport/Content/Stub/Earned");
        Transform item = Part<MissionStub>(screen, "Scrollview/Viewport/Content/Item").transform;
        foreach (string text in new[] { "Text/Name", "Text/Description", "Progress/Color/Fill/Text", "Reward/Text" })
            Part<Text>(item, text);
        Part<Image>(item, "Icon");
        Part<Image>(item, "Progress/Color/Fill");
        Part<Transform>(item, "Complete");
        // There are four rank icons, one for each of the four ranks listed in the popup.
        screen.gameObject.AddComponent<MissionScreen>().rankIcons = new Sprite[4];
        hud.SetActive(true);

        HUDManager.instance.GoToScreen(HUDManager.Screen.Missions);

        Assert.Equal("Learner", screen.Find("RankInfo/Title").GetComponent<Text>().text);
        // At 1200 m the rank is Learner, which starts at 1000 m, and Driver needs 5000 m. Progress
        // reads 1200 − 1000 = 200 of 5000 − 1000 = 4000.
        Assert.Equal("200m / 4000m", screen.Find("RankInfo/ProgressBar/Color/Fill/Text").GetComponent<Text>().text);
        var items = screen.Find("Scrollview/Viewport/Content").Cast<Transform>().Where(t => t.gameObject.activeSelf).ToList();
        // Nine mission rows are expected to be active under the list content.
        Assert.Equal(9, items.Count);
        Transform longDrive = items.Single(t => t.Find("Text/Name").GetComponent<Text>().text == "Long Drive");
        // The 500 m drive is done, so its bar is full and its Complete mark shows. No flip
        // happened, so the flip mission reads 0%.
        Assert.Equal("100%", longDrive.Find("Progress/Color/Fill/Text").GetComponent<Text>().text);
        Assert.True(longDrive.Find("Complete").gameObject.activeSelf);
        Transform flip = items.Single(t => t.Find("Text/Name").GetComponent<Text>().text == "Flipped Out");
        Assert.Equal("0%", flip.Find("Progress/Color/Fill/Text").GetComponent<Text>().text);
        var rankStubs = ranks.Find("Dialog/Items/Viewport/Content").Cast<Transform>().Where(t => t.gameObject.activeSelf).ToList();
        // The rank goals read 0, 1000, 5000 and 20000 m, matching the thresholds used above.
        Assert.Equal(new[] { "Travel 0m", "Travel 1000m", "Travel 5000m", "Travel 20000m" },
            rankStubs.Select(t => t.Find("Info/Goal").GetComponent<Text>().text));
    }

    [Fact]
    public void ARunSetsAchievementsAndReportsTheChangedOnes()
    {
        // The local user is authenticated before Achievements.Refresh reads what was reported.
        Social.localUser.Authenticate(null);
        Achievements.Refresh();
        Assert.Equal(0f, Achievements.GetProgress("runbronze"));  // a fresh player: nothing reported by an earlier one
        GameData.travelledDistance = 600f;
        GameData.carFlips = 1;
        Achievements.SetProgress("flipbronze", true);   // raised before the report, set again to the same by the run
        GameData.ApplySessionStats();
        GameData.ApplyAchievements();

        var reported = new Dictionary<string, double>();
        Social.LoadAchievements(list => { foreach (var a in list) reported[a.id] = a.percentCompleted; });
        // Reported values are percentages: runsilver's progress of 0.4 (checked at 380) is
        // reported as 40.0. Each id is reported with the achievement_ prefix.
        Assert.Equal(100.0, reported["achievement_runbronze"], 3);
        Assert.Equal(40.0, reported["achievement_runsilver"], 3);
        Assert.Equal(12.0, reported["achievement_distancesilver"], 3);
        Assert.Equal(100.0, reported["achievement_flipbronze"], 3);
        // treebronze did not change in this run, so it was never reported.
        Assert.False(reported.ContainsKey("achievement_treebronze"));
        Assert.Equal(0.4f, Achievements.GetProgress("runsilver"), 3);
    }

    [Fact]
    public void AReportedScoreComesBackAsAMarkerOnTheRoad()
    {
        Social.localUser.Authenticate(null);
        bool reported = false;
        // The callback gets true once the score has been reported.
        Leaderboards.ReportScore("failyleaderboard", 1500000, true, ok => reported = ok);
        Assert.True(reported);
        LeaderboardScore[] scores = null;
        // Asks for all-time scores from rank 0 with a count of 25. Only the one reported score
        // comes back.
        Leaderboards.GetScores("failyleaderboard", true, GKLeaderboardTimeScope.AllTime, 0, 25, s => scores = s);
        Assert.Equal(1500000, Assert.Single(scores).value);

        // The marker prefab and the manager, as the game scene holds them.
        var prefab = new GameObject("ScoreMarker");
        Part<Text>(prefab.transform, "Canvas/UserMarker/Text");
        Part<LineRenderer>(prefab.transform, "GroundLine");
        prefab.AddComponent<ScoreMarker>();
        // The manager gets the marker prefab, and the step runs its start-up.
        new GameObject("ScoreMarkers").AddComponent<ScoreMarkerManager>().markerPrefab = prefab;
        EngineLoop.Step();

        // A road section spanning 1480 m to 1520 m of the run: the world starts 2000 m behind the origin.
        var sectionGo = new GameObject("Section");
        // The section is built inactive, so WorldSection starts only once StartPoint and EndPoint
        // exist. Its z of −520 plus the 2000 m offset is 1480 m, and the end point 40 m further on
        // is 1520 m.
        sectionGo.SetActive(false);
        sectionGo.transform.position = new Vector3(0, 0, -520);
        Part<Transform>(sectionGo.transform, "StartPoint");
        Part<Transform>(sectionGo.transform, "EndPoint").localPosition = new Vector3(0, 0, 40);
        var section = sectionGo.AddComponent<WorldSection>();
        sectionGo.SetActive(true);
        var builder = new GameObject("WorldBuilder");
        // The builder stays inactive, so only its instance is set and its own start-up never runs.
        builder.SetActive(false);
        WorldBuilder.instance = builder.AddComponent<WorldBuilder>();

        ((Action)typeof(GameManager).GetField("onGameStarted", Hidden).GetValue(null))();
        // The score of 1500000 gives a marker at z −500, which is 1500 m minus the 2000 m offset,
        // inside this section's 1480 to 1520 m.
        section.Generate(1);

        ScoreMarker marker = Assert.Single(section.GetComponentsInChildren<ScoreMarker>());
        Assert.Equal(-500f, marker.transform.position.z, 3);
        // The marker carries the local user's name, "Player".
        Assert.Equal("Player", marker.transform.Find("Canvas/UserMarker/Text").GetComponent<Text>().text);
    }
}
