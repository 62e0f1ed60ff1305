/*
 * On enable, opens its animator when the linked challenge chest is collected, otherwise closed.
 */
using UnityEngine;

public class FCChestWolrdVisual : MonoBehaviour
{
    public Animator m_Animator;

    public ChallengeEventChest Chest;

    public void OnEnable()
    {
        var isChestOpen = Chest && Chest.IsChestCollected();
        m_Animator.SetBool("IsOpen", isChestOpen);
    }
}
