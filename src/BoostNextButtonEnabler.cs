/*
 * Keeps the button unclickable from enable onward until its parent panel stops playing and every
 * required boost is active, re-checking each frame.
 */
using UnityEngine;
using UnityEngine.UI;

public class BoostNextButtonEnabler : MonoBehaviour
{
    Button Reference;
    CPanel panel;

    void OnEnable()
    {
        if (!Reference)
            Reference = GetComponent<Button>();

        if (!panel)
            panel = GetComponentInParent<CPanel>();

        Reference.interactable = false;
    }

    void Update()
    {
		Reference.interactable = !panel.IsPlaying && MonoService<Boosts.BoostsAssistant>.Instance.AllRequiredBoostsAreActive();
    }
}
