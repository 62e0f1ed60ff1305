using System;
using System.ComponentModel;

/// <summary>
/// Values are explicit and not contiguous. Empty and Random are negative, apart from the real
/// colours, and 8 is unassigned, so don't use this range as a dense index.
/// </summary>
[Serializable]
public enum ChipColor
{
    // Non-color values
    Empty = -2,                             // Empty, no chip found in this space
    Random = -1,                            // Random color, used in conjunction with overloaded interface methods (e.g. PlaceChipById())

    // Primary colors (matchables)
    Red = 0,                                // Red chip
    Green = 1,                              // Green chip 
    Blue = 2,                               // Blue chip
    Yellow = 3,                             // Yellow chip
    Purple = 4,                             // Purple chip
    Orange = 5,                             // Orange chip
    Black = 6,                              // Black chip
    White = 7,
    NonMatching = 9,
    Multicolor = 10,
    [Description("Matches this chip with others that have the same power id")]
    MatchOnPowerId = 11,
    JamBarrel = 12,

    Brown = 13,
    CoffeeSack = 14,
}
