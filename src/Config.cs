using System;

/// <summary>
/// Attribute representing a config field.
/// </summary>
public class Config : Attribute
{
    /// <summary>
    /// Marks a public static non-const field for ConfigManager.UpdFields; the description becomes
    /// its comment.
    /// </summary>
    public Config(string description)
    {
        Description = description;
    }

    /// <summary>
    /// Description of the field.
    /// </summary>
    public string Description { get; set; }
}
