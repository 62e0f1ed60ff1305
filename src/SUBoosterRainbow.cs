/*
 * Spends one "rainbow" booster from the profile and removes it from SUBoosterButton.bag. It then
 * yields four times to Utils.WaitFor with the board's GetIsSettled check and destroys its own
 * GameObject.
 */
using System.Collections;
using SharedCore;
using UnityEngine;

#pragma warning disable 0649

public class SUBoosterRainbow : MonoBehaviour
{
	private void Start()
	{
		var boosterName = "rainbow";
		MonoService<ProfileAssistant>.Instance.LocalProfile[boosterName]--;
		SUBoosterButton.bag.Remove(boosterName);
		StartCoroutine(BoosterRountine());
	}

	private IEnumerator BoosterRountine()
	{
		int total = 4;
		int count = total;

		while (count > 0)
		{
			yield return StartCoroutine(Utils.WaitFor(MonoService<SessionAssistant>.Instance.CurrentSession.Board.GetIsSettled, 0.3f));

			count--;
		}

		Destroy(gameObject);
    }
}
