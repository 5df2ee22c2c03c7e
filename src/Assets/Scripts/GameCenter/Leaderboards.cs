using UnityEngine;
using System;

public static class Leaderboards
{
  public static void ReportScore(string leaderboardId, long score, bool setAsDefault, System.Action<bool> onComplete = null)
  {
    GameCenter_GPGSConfig.Leaderboard lbEntry;
    if(GameCenter_GPGSConfig.instance.leaderboards.TryGetValue(leaderboardId, out lbEntry))
    {
    }
  }

  public static void ReportTime(string leaderboardId, float levelTime, bool setAsDefault, System.Action<bool> onComplete = null)
  {
    GameCenter_GPGSConfig.Leaderboard lbEntry;
    if(GameCenter_GPGSConfig.instance.leaderboards.TryGetValue(leaderboardId, out lbEntry))
    {
    }
  }

  public static void Show(string leaderboardId)
  {
    GameCenter_GPGSConfig.Leaderboard lbEntry;
    if(GameCenter_GPGSConfig.instance.leaderboards.TryGetValue(leaderboardId, out lbEntry))
    {
      UnityEngine.Social.ShowLeaderboardUI();
    }
  }

  public static void GetScores(string leaderboardId, bool friendsOnly, GKLeaderboardTimeScope timeScope
      , int skip, int limit 
      , Action<LeaderboardScore[]> onResult)
  {
  }

}
