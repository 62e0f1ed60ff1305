/*
 * Keeps a Button non-interactable while its parent CPanel is playing and enables it one frame
 * after playback ends; without a parent panel the button is enabled at once.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class EnableButtonAfterPageDoneAnimating : MonoBehaviour {

    public bool allowInteraction = false;
    private Button Reference;
    private CPanel panel;

    private void OnEnable()
    {
        if (!Reference)
        {
            // The Button and the parent panel are looked up once and reused on later enables.
            Reference = GetComponent<Button>();
        }

        if (!panel)
        {
            panel = GetComponentInParent<CPanel>();
        }

        if (panel)
        {
            Reference.interactable = false;
            allowInteraction = false;
            StartCoroutine(EnableInteractionAfterScreenDone());
        }
        else
        {
            allowInteraction = true;
            Reference.interactable = true;
        }
    }

    IEnumerator EnableInteractionAfterScreenDone()
    {
        while (panel.IsPlaying)
        {
            yield return 0;
        }
        yield return 0;
        allowInteraction = true;
        Reference.interactable = true;

    }

}
