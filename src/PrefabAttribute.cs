using System;

/// <summary>Names the prefab (under Resources) a service is made from when none is in the scene; without a name it is the class's name.</summary>
[AttributeUsage(AttributeTargets.Class)]
public class PrefabAttribute : Attribute
{
	public readonly string Name;

	public PrefabAttribute(string name = null)
	{
		Name = name;
	}
}
