/*
 * Inspector entry pairing a reward type with its UI and counter.
 */
using System;
using UnityEngine;

[Serializable]
public class FactoryRewardItem
{
    public RewardType Type;
    public GameObject UIElements;
    public TMPro.TextMeshProUGUI AmountCounter;
}
