/// <summary>
/// How a target is met: by collecting, by clearing or by character activation.
/// </summary>
public enum TargetMethod
{
    Collect,
    Clear,
    CharacterActivation
}
