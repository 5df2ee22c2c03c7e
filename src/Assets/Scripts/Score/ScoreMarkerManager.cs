/*
 * Turns leaderboard scores into distance markers along the track. At game start it requests the
 * top 25 social scores, adds a ghost entry during a replay challenge and sorts them highest first.
 * It then hands markers out to world sections, starting from the lowest score and working upward,
 * as sections become active.
 */
using UnityEngine;

public class ScoreMarkerManager : MonoBehaviour
{
    public static ScoreMarkerManager instance;

    public GameObject markerPrefab;

    private const string LEADERBOARD_ID = "failyleaderboard";

    private LeaderboardScore[] scores;

    private int nextScore = -1;

    private void Awake() {
        instance = this;
    }

    private void Start() {
        GameManager.onGameStarted += OnGameStarted;
        WorldSection.AddScoreMarker += AddMarkers;
    }

    private void OnDestroy() {
        if (instance == this) {
            instance = null;
        }

        GameManager.onGameStarted -= OnGameStarted;
        WorldSection.AddScoreMarker -= AddMarkers;
    }

    void OnGameStarted() {
        scores = null;
        nextScore = -1;

        Leaderboards.GetScores(LEADERBOARD_ID, true /*social */, GKLeaderboardTimeScope.AllTime, 0, 25,
            OnScoresReceived);
    }

    void OnScoresReceived(LeaderboardScore[] new_scores) {
        // An empty list is kept only when a ghost replay is being challenged, since the ghost
        // entry alone still needs a marker.
        if (new_scores == null || (new_scores.Length <= 0 && !BrakesReplayManager.ChallengingReplay())) {
            return;
        }

        var allScores = new System.Collections.Generic.List<LeaderboardScore>(new_scores);

        if (BrakesReplayManager.ChallengingReplay()) {
            var score = new LeaderboardScore();
            score.player.displayName = "Ghost";
            score.value = (long) (BrakesReplayManager.ghostReplay.distance * 1000);
            allScores.Add(score);
        }

        scores = allScores.ToArray();
        // nextScore starts at the last index, which after the descending sort holds the lowest
        // score.
        nextScore = scores.Length - 1;

        System.Array.Sort(scores, (LeaderboardScore x, LeaderboardScore y) => (int) (y.value - x.value));

        WorldBuilder.instance.ForEachActiveSection(AddMarkers);
    }

    public void AddMarkers(WorldSection section) {
        if (nextScore < 0) {
            return;
        }

        float endZ = section.GetEndPoint().position.z;

        while(true) {
            // Scores are stored in thousandths of a unit and offset by 2000, so a value of
            // 2,500,000 maps to z 500.
            float z = scores[nextScore].value / 1000f - 2000f;
            if (endZ < z) {
                break;
            }

            GameObject newMarker = Instantiate(markerPrefab);
            newMarker.GetComponent<ScoreMarker>().Setup(section, z, scores[nextScore].player.displayName);

            nextScore--;
            if (nextScore < 0)
                break;
        }
    }
}
