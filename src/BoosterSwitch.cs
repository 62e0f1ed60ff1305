/*
 * Runs the hand booster, which forces a swap of two chips chosen by the player. The Switch
 * coroutine replaces ControlAssistant.SwapHandler with a lambda that only records the attempted
 * pair and its direction. Once both chips are known, it restores the normal
 * AnimationAssistant.SwapTwoItem handler, spends one "hand" from the profile and plays a rotated
 * hand animation. It then performs the swap and unpauses.
 */
using System.Collections;
using UnityEngine;

public class BoosterSwitch : MonoBehaviour
{
	private BoosterButton booster;
	public Animation hand;

	void OnEnable()
	{
		StartCoroutine(Switch());
	}

	void OnDisable()
    {
		// The default handler is also restored here, so disabling mid-booster does not leave the
		// capturing lambda in place.
		ControlAssistant.SwapHandler = MonoService<AnimationAssistant>.Instance.SwapTwoItem;
    }

	IEnumerator Switch()
	{       
        hand.gameObject.SetActive(false);
        yield return StartCoroutine(Utils.WaitFor(MonoService<SessionAssistant>.Instance.CurrentSession.Board.GetIsSettled, 0.1f));
        Chip chipA = null;
        Chip chipB = null;
        Side side = Side.Null;

        ControlAssistant.SwapHandler = (c, c1) =>
        {
            if (!c.Slot)
                return;
            if (c1)
            {
                chipA = c;
                chipB = c1;
                Vector3 delta = c1.transform.position - c.Slot.transform.position;
                // The direction comes from the dominant axis. For example, a delta of (0.3, -1.2)
                // has the larger absolute y and a negative y, which gives Side.Bottom.
                if (Mathf.Abs(delta.x) > Mathf.Abs(delta.y))
                    side = delta.x > 0 ? Side.Right : Side.Left;
                else
                    side = delta.y > 0 ? Side.Top : Side.Bottom;
            }
        };
        while (chipA == null || chipB == null)
            yield return 0;

        MonoService<ProfileAssistant>.Instance.LocalProfile["hand"]--;
        ControlAssistant.SwapHandler = MonoService<AnimationAssistant>.Instance.SwapTwoItem;
        
        Vector3 rotation = new Vector3();
        // Maps the direction to a z rotation for the hand: Bottom 0, Left -90, Top 180, Right 90.
        // Side.Null keeps 0.
        switch (side)
        {
            case Side.Bottom:
                rotation.z = 0;
                break;
            case Side.Left:
                rotation.z = -90;
                break;
            case Side.Top:
                rotation.z = 180;
                break;
            case Side.Right:
                rotation.z = 90;
                break;
        }
		hand.gameObject.SetActive(true);
		hand.transform.position = chipA.Slot.transform.position;
		hand.transform.eulerAngles = rotation;
        hand.Play();
		yield return new WaitForSeconds(0.5f);
        // The swap starts half a second into the hand animation, and the coroutine then waits for
        // the animation to finish.
        MonoService<AnimationAssistant>.Instance.SwapTwoItem(chipA, chipB, true, false);
		while (hand.isPlaying)
			yield return 0;

        hand.gameObject.SetActive(false);
        MonoService<UIAssistant>.Instance.UnPause();
    }
}
