using System.Collections.Generic;
using TMPro;
using UnityEngine;

/// <summary>
/// A rising score number over the board (pooled item "ScoreBubble"), tinted with the scoring
/// colour and scaled by ScoreAssistant.ScaleForScore. Bubblings with the same id (0 or more)
/// while one is showing add to it; bubbles are placed apart so they do not cover each other.
/// </summary>
public class ScoreBubble : MonoBehaviour
{
	public const string BubbleAssetName = "ScoreBubble";
	public const string BonusBubbleAssetName = "BonusBubble";

	/// <summary>Closest two bubbles may be; a new one is raised by this much until it is clear.</summary>
	public static float MinimumDistance = 0.5f;

	public TextMeshPro text;
	public ChipColorBroadcaster broadcaster;
	public int Score;
	public int GroupId = -1;

	private static List<ScoreBubble> activeBubbles = new List<ScoreBubble>();

	private void OnDisable()
	{
		activeBubbles.Remove(this);
	}

	public static void Bubbling(int score, Vector3 position, ChipColor color, int id = -1)
	{
		ScoreBubble bubble = id < 0 ? null : activeBubbles.Find(b => b.GroupId == id);
		if (bubble)
		{
			bubble.Score += score;
		}
		else
		{
			bubble = MonoService<ContentAssistant>.Instance.gameObject.Retrieve(BubbleAssetName, GetNonOverlappingPosition(position)).GetComponent<ScoreBubble>();
			bubble.Score = score;
			bubble.GroupId = id;
			if (bubble.broadcaster)
			{
				bubble.broadcaster.primaryColor.Value = color;
			}
			activeBubbles.Add(bubble);
		}
		if (bubble.text)
		{
			bubble.text.text = bubble.Score.ToString();
		}
		bubble.transform.localScale = Vector3.one * MonoService<ScoreAssistant>.Instance.ScaleForScore(bubble.Score);
	}

	/// <summary>The callout for a score bonus chip taken in a match or an effect.</summary>
	public static void BonusBubble(Vector3 position)
	{
		MonoService<ContentAssistant>.Instance.gameObject.Retrieve(BonusBubbleAssetName, GetNonOverlappingPosition(position));
	}

	/// <summary>
	/// The position raised by MinimumDistance steps until no showing bubble is nearer than that.
	/// </summary>
	public static Vector3 GetNonOverlappingPosition(Vector3 position)
	{
		Vector3 result = position;
		for (int i = 0; i <= activeBubbles.Count && activeBubbles.Exists(b => Vector2.Distance(b.transform.position, result) < MinimumDistance); i++)
		{
			result.y += MinimumDistance;
		}
		return result;
	}
}
