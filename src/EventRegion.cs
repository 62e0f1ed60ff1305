/*
 * Region subclass for the event map; initialisation is the base one.
 */
using UnityEngine;
using UnityEngine.UI;

using SharedCore;

using DG.Tweening;

public class EventRegion : Region
{
    public override void Init()
    {
        base.Init();
    }
}
