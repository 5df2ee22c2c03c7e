/*
 * Loads achievement and leaderboard ID pairs once from a JSON text asset in Resources at
 * Global.ResourceRoot + "/config", parsed with MiniJSON. Each named entry becomes an object
 * holding its Game Center ID (key "gcID"), its GPGS ID and a sequential number. The lazily built
 * singleton exposes both sets as dictionaries keyed by entry name.
 */
using UnityEngine;
using System.Collections.Generic;

public class GameCenter_GPGSConfig
{
    public class Achievement
    {
        public string gamecenterID;
        public string gpgsID;

        /// <summary>
        /// Position of the entry in the order its JSON section is enumerated, counting from 0.
        /// Achievements and leaderboards are numbered independently, so both can have an id of 0.
        /// </summary>
        public int id;
    }

    public class Leaderboard
    {
        public string gamecenterID;
        public string gpgsID;

        public int id;
    }

    private static GameCenter_GPGSConfig _instance;

    private GameCenter_GPGSConfig()
    {
        string resPath = Global.ResourceRoot + "/config";

        TextAsset textAsset = Resources.Load<TextAsset>(resPath);
        // If the asset is not found, nothing is parsed and both dictionaries stay null.
        if (textAsset != null)
        {
            Dictionary<string, object> dict = MiniJSON.Json.Deserialize(textAsset.ToString()) as Dictionary<string, object>;

            object objectAchievements;
            if (dict.TryGetValue("achievements", out objectAchievements))
            {
                int id = 0;

                Dictionary<string, object> dictAchievements = objectAchievements as Dictionary<string, object>;
                achievements = new Dictionary<string, Achievement>(dictAchievements.Count);

                foreach (var pair in dictAchievements)
                {
                    Dictionary<string, object> dictTemp = pair.Value as Dictionary<string, object>;

                    Achievement achievement = new Achievement();
                    // A missing "gcID" or "gpgsID" key makes the indexer throw
                    // KeyNotFoundException. A value that is not a string becomes null.
                    achievement.gamecenterID = dictTemp["gcID"] as string;
                    achievement.gpgsID = dictTemp["gpgsID"] as string;
                    achievement.id = id++;

                    achievements.Add(pair.Key, achievement);
                }
            }

            object objectLeaderboards;
            if (dict.TryGetValue("leaderboards", out objectLeaderboards))
            {
                int id = 0;

                Dictionary<string, object> dictLeaderboards = objectLeaderboards as Dictionary<string, object>;
                leaderboards = new Dictionary<string, Leaderboard>(dictLeaderboards.Count);

                foreach (var pair in dictLeaderboards)
                {
                    Dictionary<string, object> dictTemp = pair.Value as Dictionary<string, object>;

                    Leaderboard leaderboard = new Leaderboard();
                    leaderboard.gamecenterID = dictTemp["gcID"] as string;
                    leaderboard.gpgsID = dictTemp["gpgsID"] as string;
                    leaderboard.id = id++;

                    leaderboards.Add(pair.Key, leaderboard);
                }
            }
        }
    }

    /// <summary>
    /// The instance is built on first read and reused afterwards, so the asset is read and parsed
    /// only once.
    /// </summary>
    public static GameCenter_GPGSConfig instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new GameCenter_GPGSConfig();
            }
            return _instance;
        }
    }

    /// <summary>
    /// Null when the asset or the "achievements" section is absent, so callers must check before
    /// using it.
    /// </summary>
    public Dictionary<string, Achievement> achievements
    { get; private set; }

    public Dictionary<string, Leaderboard> leaderboards
    { get; private set; }
}
