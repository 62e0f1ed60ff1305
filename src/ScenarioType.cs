/// <summary>
/// Kinds of scenario: a level, one of several character moments, or NONE.
/// </summary>
public enum ScenarioType
{
    LEVEL,
    CHARACTER_INTRODUCTION,
    CHARACTER_ACTIVATION,
    CHARACTER_SECONDARY_ACTIVATION,
    CHARACTER_BOARD_TRANSITION,
    CHARACTER_LEVEL_PASSED,
    CHARACTER_PREACTIVATION,
    NONE
}
