/*
 * Runs the spoon booster, which clears a chosen slot. While the component is enabled, player
 * control is turned off. The Cut coroutine waits for the board's settle check, then polls input
 * each frame until a valid slot is picked. It plays the spoon animation, spends one "spoon" from
 * the local profile and crushes the slot, then unpauses the UI.
 */
using System.Collections;
using UnityEngine;

#pragma warning disable 0649

[RequireComponent(typeof(BoosterButton))]
public class BoosterCut : MonoBehaviour
{
	BoosterButton booster;
	public Animation spoon;
    
    void OnEnable()
    {
        TurnController(false);
        StartCoroutine(Cut());
    }

    void OnDisable()
    {
        TurnController(true);
    }

    void TurnController(bool b)
    {
        // OnEnable disables the ControlAssistant and OnDisable enables it, so normal swaps are
        // blocked while the booster waits for a tap.
        MonoService<ControlAssistant>.Instance.enabled = b;
    }

	IEnumerator Cut()
	{       
        spoon.gameObject.SetActive(false);
        yield return StartCoroutine(Utils.WaitFor(MonoService<SessionAssistant>.Instance.CurrentSession.Board.GetIsSettled, 0.1f));
        Slot target = null;
        while (true)
        {
			// A mouse press or the end of the first touch takes Slot.Selected, which may still be
			// null, in which case polling continues.
			if ((Input.GetMouseButtonDown(0) || (Input.touchCount > 0 && Input.GetTouch(0).phase == TouchPhase.Ended)))
				target = Slot.Selected;
			// The slot is accepted if it is empty or its chip has no DropChipCollector. Otherwise
			// the loop keeps waiting.
			if (target != null && (!target.Chip || !target.Chip.GetComponent<DropChipCollector>()))
			{
				spoon.transform.position = target.transform.position;
				spoon.gameObject.SetActive(true);
                spoon.Play();
                // CPanel.uiAnimation is raised here and lowered after the animation ends,
                // bracketing the spoon's playback.
                ++CPanel.uiAnimation;
                yield return new WaitForSeconds(.91f);
		
                MonoService<ProfileAssistant>.Instance.LocalProfile["spoon"]--;

				target.CrushSlot(false, false, true, false);
                MonoService<SessionAssistant>.Instance.CurrentSession.EventCounter();
                // The slot is crushed a second time only if a chip is still there after the first
                // crush.
                if (target.Chip)
                    target.CrushSlot(false, false, true, false);
				while (spoon.isPlaying)
					yield return 0;
                
                spoon.gameObject.SetActive(false);
                --CPanel.uiAnimation;
				break;
            }
            yield return 0;
        }
        MonoService<UIAssistant>.Instance.UnPause();
    }
}
