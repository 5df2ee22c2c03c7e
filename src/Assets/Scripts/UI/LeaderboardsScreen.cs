/*
 * Declares a leaderboard screen component that has no behaviour.
 */
using UnityEngine;
using UnityEngine.UI;

public class LeaderboardsScreen : MonoBehaviour
{
}
