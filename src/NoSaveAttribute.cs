using System;

/// <summary>
/// Properties decorated with the NoSave attribute will not be serialized for
/// sending to and from a server.
/// </summary>
[AttributeUsage(AttributeTargets.All, Inherited = true, AllowMultiple = true)]
public class NoSaveAttribute : Attribute
{
	/// <summary>
	/// SERVER drops the member from server saves and NESTED scans the member's own type.
	/// PlayerProfile ignores LOCAL.
	/// </summary>
	public enum ELocation
	{
		SERVER = 0,
		LOCAL = 1,
		NESTED = 2,
	}

	public ELocation Location;
	
	public NoSaveAttribute(ELocation location)
	{
		Location = location;
	}
}
