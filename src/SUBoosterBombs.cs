/*
 * Spends one "bombs" booster from the local profile and removes it from SUBoosterButton.bag on
 * Start. It then runs four rounds, each yielding twice to Utils.WaitFor with the board's
 * GetIsSettled check and a 0.3 value, and destroys its own GameObject.
 */
using System.Collections;
using SharedCore;
using UnityEngine;

public	class SUBoosterBombs : MonoBehaviour
{
	private void Start()
	{
		var boosterName = "bombs";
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

			yield return StartCoroutine(Utils.WaitFor(MonoService<SessionAssistant>.Instance.CurrentSession.Board.GetIsSettled, 0.3f));

			count--;
		}

		Destroy(gameObject);
	}
}
