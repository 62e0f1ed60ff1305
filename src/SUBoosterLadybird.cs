/*
 * Spends one "ladybird" booster and removes it from SUBoosterButton.bag. The coroutine then spawns
 * ten ladybirds, one after each wait on the board's settle check, and crushes the slot of each
 * one. It destroys its own GameObject when done.
 */
using System.Collections;
using SharedCore;
using UnityEngine;

public	class SUBoosterLadybird : MonoBehaviour
{
	private void Start()
	{
		var boosterName = "ladybird";
		MonoService<ProfileAssistant>.Instance.LocalProfile[boosterName]--;
		SUBoosterButton.bag.Remove(boosterName);
		StartCoroutine(BoosterRountine());
	}

	private IEnumerator BoosterRountine()
	{
		int total = 10;
		int count = total;
        
		while (count > 0)
		{
			yield return StartCoroutine(Utils.WaitFor(MonoService<SessionAssistant>.Instance.CurrentSession.Board.GetIsSettled, 0.3f));
            // The item name is "Ladybird" plus a colour picked by Game.Random from the first
            // Chip.ColorCount entries of Chip.colors.
            GameObject ladybird = MonoService<ContentAssistant>.Instance.GetItem("Ladybird" + Chip.colors[Game.Random.Range(0, Chip.ColorCount)]);
            float angle = Game.Random.Range(0f, 360f) * Mathf.Deg2Rad;
			// The spawn point lies in a random direction at a distance of Chip.ColorCount from the
			// origin.
			ladybird.transform.position = new Vector3(Mathf.Cos(angle), Mathf.Sin(angle), 0f) * Chip.ColorCount;
			MonoService<SessionAssistant>.Instance.CurrentSession.EventCounter();
            // EventCounter is called first, then the ladybird's own Slot is crushed with
            // ignoreExtraEvents set.
            ladybird.GetComponent<Slot>().CrushSlot(ignoreExtraEvents: true);
            count--;
		}
        
		Destroy(gameObject);
	}
}
