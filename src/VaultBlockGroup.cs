/*
 * A weighted set of vault prizes with an id. GetRandomPrize draws from a working copy of Prizes
 * and refills it once it is empty, so draws repeat in rounds.
 */
using System;
using System.Linq;
using SharedCore;
using UnityEngine;

[Serializable]
public class VaultBlockGroup
{
    public int Id;
    [SerializeField] public WeightedProbabilityList<VaultBlockPrize> Prizes = new WeightedProbabilityList<VaultBlockPrize>();
    /// <summary>
    /// Working copy that RemoveRandomItem draws from; when Count reaches 0 it is refilled from
    /// Prizes.
    /// </summary>
    WeightedProbabilityList<VaultBlockPrize> _currentPrizeRotationPrize = new WeightedProbabilityList<VaultBlockPrize>();

    public VaultBlockGroup(bool fill = false)
    {
        if (fill && Prizes.Count == 0)
        {
            // With fill, an empty group starts with one prize built with 3, at weight 1.
            Prizes.Add(new VaultBlockPrize(3), 1);
        }
    }

    public VaultBlockGroup Clone()
    {
        // Builds a group with the same Id and a new item list of cloned prizes with the same
        // weights and total; the rotation starts empty.
        return new VaultBlockGroup(fill: false) {
            Id = Id,
            Prizes =
            {
                Items = Prizes.Items.Select(x => new WeightedValue<VaultBlockPrize> (x.Value.Clone(), x.Weight)).ToList(),
                TotalWeight = Prizes.TotalWeight
            },
        };
    }

    public VaultBlockPrize GetRandomPrize()
    {
        if (_currentPrizeRotationPrize == null || _currentPrizeRotationPrize.Count == 0)
        {
            _currentPrizeRotationPrize = new WeightedProbabilityList<VaultBlockPrize>();
            if (Prizes != null)
            {
                _currentPrizeRotationPrize.Items = Prizes.Items.Select(x => new WeightedValue<VaultBlockPrize>(x.Value.Clone(), x.Weight)).ToList();
                _currentPrizeRotationPrize.TotalWeight = Prizes.TotalWeight;
            }
        }

        if (_currentPrizeRotationPrize == null || _currentPrizeRotationPrize.Count == 0)
        {
            Debug.LogWarning("Return default zero based prize. VaultBlockGroup");
            // Only reached when Prizes is null or has no items.
            return new VaultBlockPrize(0);
        }
		
        return _currentPrizeRotationPrize.RemoveRandomItem();
    }
    public static implicit operator bool (VaultBlockGroup me)
    {
        // Lets a group be tested as a condition, such as if (group), which is true for any
        // non-null instance.
        return me != null;
    }
}
