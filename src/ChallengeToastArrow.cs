/*
 * Hides the arrow by deactivating the GameObject it sits on.
 */
using UnityEngine;

public class ChallengeToastArrow : MonoBehaviour
{
    public void HideArrow()
    {
        gameObject.SetActive(false);
    }
}
