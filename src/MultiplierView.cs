/*
 * Holds the wall objects, color broadcaster and animator that a Multiplier drives.
 */
using SharedCore;
using UnityEngine;

public class MultiplierView : MonoBehaviour
{
    public GameObject wallLeftView;
    public GameObject wallRightView;
    public GameObject wallTopView;
    public GameObject wallBottomView;
    public ChipColorBroadcaster broadcaster;
    public Animator anim;
}
