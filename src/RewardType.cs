/*
 * Kinds of reward: hard currency, lives, boosters, boosts or unlimited lives.
 */
using System;

[Serializable]
public enum RewardType
{
    HardCurrency,
    Lifes,
    Booster,
    Boost,
    UnlimitedLives,
}
