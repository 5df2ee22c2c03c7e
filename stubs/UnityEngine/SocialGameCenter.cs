// Stand-in for the Game Center plugin's GKLeaderboardTimeScope (the GameKit leaderboard time scope, global
// namespace as the plugin has it), which Leaderboards.cs and ScoreMarkerManager.cs name. Written from the callers.
public enum GKLeaderboardTimeScope
{
    Today = 0,
    Week = 1,
    AllTime = 2
}
