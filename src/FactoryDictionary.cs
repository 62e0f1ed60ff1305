using UnityEngine;
using System;

// enum values are used as indices in arrays for quick lookahead, therefore proper order is required
public enum FactoryColor { BRONZE, SILVER, GOLD }

// struct used to display rewards in Happy Monster top ui factory button
[Serializable]
public struct HappyMonsterFactoryReward
{
    /// <summary>
    /// Unity serializes these fields by name, so renaming one drops values already stored in
    /// assets.
    /// </summary>
    public RewardType Type;
    public int SecondaryType;
    public int Amount;
}
