using TMPro;
using UnityEngine;

/// <summary>A friend's row in the leaderboard popup.</summary>
public class LeaderboardEntry : MonoBehaviour
{
	public TextMeshProUGUI Name;
	public string FbId;
}
