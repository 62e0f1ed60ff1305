/**
 * @addtogroup DynamicDifficulty
 * @{ */

/** @brief Challenge event communicating message names. */
public static class ChallengeEventEvents
{
    /// <summary>
    /// Each value is the class name, a dot and the field name, so the five keys stay distinct;
    /// being static readonly rather than const, they cannot be used as switch case labels.
    /// </summary>
    public static readonly string OnTargetValueChanged = "ChallengeEventEvents.OnTargetValueChanged";
    public static readonly string OnRewardGranted = "ChallengeEventEvents.OnRewardGranted";
    public static readonly string OnMeterAnimatingStart = "ChallengeEventEvents.OnMeterAnimatingStart";
    public static readonly string OnMeterAnimatingFinished = "ChallengeEventEvents.OnMeterAnimatingFinished";
    public static readonly string OnMeterShowCloseButtons = "ChallengeEventEvents.OnMeterShowCloseButtons";
}


/** @} */
