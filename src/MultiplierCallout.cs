/*
 * Shows rising "+N" multiplier numbers. A static list holds every live callout. Create either adds
 * the amount to a callout already showing the same non-negative group id, or spawns a new one at a
 * non-overlapping position and registers it. Disabling a callout drops it from the list.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class MultiplierCallout : MonoBehaviour
{
	public TextMeshPro text;
	public ChipColorBroadcaster broadcaster;
	public int Amount;
	/// <summary>
	/// A value of -1 marks a callout that never merges with others.
	/// </summary>
	public int GroupId = -1;

	public static List<MultiplierCallout> activeMultipliers = new List<MultiplierCallout>();
	private void OnDisable()
	{
		activeMultipliers.Remove(this);
	}

	public static bool AddAmountToGroup(int amount, int id)
	{
		// Negative ids never merge, so each call with id -1 creates a new callout.
		if (id < 0)
			return false;
		foreach (var mul in activeMultipliers)
		{
			// Only the first callout with this id takes the amount. For example, an existing +3
			// plus 2 shows "+5".
			if (id == mul.GroupId)
			{
				mul.Amount += amount;
				mul.text.text = "+" + mul.Amount;
				return true;
			}
		}
		return false;
	}
	
	public static void Create(int amount, Vector3 location, ChipColor color = ChipColor.Purple, int id = -1)
	{
		if(!AddAmountToGroup(amount, id))	
		{
			var position = ScoreBubble.GetNonOverlappingPosition(location);
			GameObject scoreCalloutPrefab =
				MonoService<ContentAssistant>.Instance.gameObject.Retrieve("Multiplier_RisingNumber",
					position);
			var callout = scoreCalloutPrefab.GetComponent<MultiplierCallout>();
			// The color is set through the callout's broadcaster, not on the text directly.
			callout.broadcaster.primaryColor.Value = color;
			callout.Amount = amount;
			callout.GroupId = id;
			callout.text.text = "+" + callout.Amount;
			activeMultipliers.Add(callout);
		}
		
	}
}
