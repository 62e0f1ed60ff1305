using System.Collections;
using TMPro;
using UnityEngine;

/// <summary>
/// The field info bar's callout for score bonus chips: a copy of the chip flies onto it and, once it lands, the copy
/// goes and the callout shows the bonus ("+1000"). It only shows the bonus: it adds nothing to the score.
/// </summary>
public class BonusScoreCallout : MonoBehaviour
{
	public TMP_Text text;
	public float FlyDuration = 0.5f;

	public void FlyToImpact(GameObject flyingCopy, int bonusScore)
	{
		StartCoroutine(Fly(flyingCopy, bonusScore));
	}

	IEnumerator Fly(GameObject flyingCopy, int bonusScore)
	{
		yield return StartCoroutine(flyingCopy.FlyTowardsAndScaleToTarget(transform, FlyDuration));
		Destroy(flyingCopy);
		if (text)
			text.text = "+" + bonusScore;
	}
}
