/*
 * On enable, opens its animator when the linked event chest is collected, otherwise closed.
 */
using UnityEngine;

public class LTLEChestWorldVisual : MonoBehaviour
{
    public Animator m_Animator;

    public EventChestNode Chest;

    public void OnEnable()
    {
        var isChestOpen = Chest && Chest.IsChestCollected();
        m_Animator.SetBool("IsOpen", isChestOpen);
    }
}
