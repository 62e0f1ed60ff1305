/*
 * Boost lists three boosts, and BoosterVariant pairs a BoostState with the GameObject used for
 * that state.
 */
using System;
using UnityEngine;

namespace Boosts
{
    public enum Boost
    {
        DoubleSuperFood,
        Megafood,
        ShootingStar
    }

    public enum BoostState
    {
        Active,
        InInventory,
        Empty,
        Locked
    }

    [Serializable]
    public struct BoosterVariant
    {
        public BoostState State;
        public GameObject GameObject;
    }
}
