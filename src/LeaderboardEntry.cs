using TMPro;
using UnityEngine;

/// <summary>A friend's row in the leaderboard popup: name, score, and Help when the friend asked for gold.</summary>
public class LeaderboardEntry : MonoBehaviour
{
	public TextMeshProUGUI Name;
	public TextMeshProUGUI Score;
	public GameObject HelpButton;
	public string FbId;

	public void OnHelpClicked()
	{
		LeaderboardPopup.m.ShowHelpAFriend(this);
	}
}
