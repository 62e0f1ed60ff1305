using System;

/// <summary>
/// Class containing attributes describing a static class.
/// </summary>
public class ConfigDescriptor : Attribute
{
    /// <summary>
    /// Description has no constructor argument; set it as a named attribute argument.
    /// </summary>
    public ConfigDescriptor(Type possessingType, string typeDescribed)
    {
        FieldDescribed = typeDescribed;

        PossessingType = possessingType;
    }

    public string FieldDescribed { get; set; }

    public Type PossessingType { get; set; }

    public string Description { get; set; }
}
