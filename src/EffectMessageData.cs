using System.Collections.Generic;
using UnityEngine;

public class EffectMessageData {
    
    /// <summary>
    /// Chip with the effect
    /// </summary>
    public Chip EffectChip;

    /// <summary>
    /// Position of the effect
    /// </summary>
    public Vector2 Position;

    /// <summary>
    /// Affected chips scores
    /// </summary>
    public List<int> Scores = new List<int>();

    /// <summary>
    /// Has effect affected a score bonus chip
    /// </summary>
    public bool ContainedScoreBonusChip;

    public void RegisterAffectedChip(Chip chip) {
        // Chips that test false add neither a score nor a bonus flag.
        if (!chip) return;

        // Sticky: once any registered chip is a ScoreBonus chip, the flag stays set.
        ContainedScoreBonusChip |= chip.PowerId == Chip.SpecialId.ScoreBonus;
        Scores.Add(chip.Score());
    }
}
