using System;

/// <summary>
/// None comes first, so a default-initialised GeneratorMode field means the board generates no
/// chips.
/// </summary>
public enum GeneratorMode
{
    /// <summary>
    /// Board does not generate new chips, remains empty
    /// </summary>
    None,
    /// <summary>
    /// Chip colors to place are chosen at random from generator's whitelist
    /// </summary>
    Random,
    /// <summary>
    /// Chip colors are picked at random for each space on the board. The selected colors are cycled through until the board is filled.
    /// </summary>
    Cycle,
    /// <summary>
    /// Upon settlement, an arbitrary number spaces are randomly filled with chips with colors that are specified from the generator's whitelist colors list,
    /// randomly cycling through the list if more spaces need to be filled.
    /// </summary>
    FixedToRandom,
}
