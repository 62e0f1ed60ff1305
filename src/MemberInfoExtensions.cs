using System;
using System.Reflection;

/// <summary>
/// Reflection helpers for the profile's save filter.
/// </summary>
public static class MemberInfoExtensions
{
	/// <summary>
	/// The type a field or property holds; null for any other member.
	/// </summary>
	public static Type GetPropertyOrFieldType(this MemberInfo member)
	{
		var field = member as FieldInfo;
		if (field != null)
			return field.FieldType;
		var property = member as PropertyInfo;
		return property != null ? property.PropertyType : null;
	}
}
