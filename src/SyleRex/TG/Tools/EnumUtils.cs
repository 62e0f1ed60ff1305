using System;
using System.ComponentModel;
using System.Linq;

namespace SyleRex.TG.Tools
{
	/// <summary>
	/// Enum values by their [Description] text (e.g. SecondaryIdType.IDP_FACEBOOK is "facebook");
	/// a value without one goes by its lower-case name.
	/// </summary>
	public static class EnumUtils
	{
		public static string ToDescription<T>(this T value) where T : struct, Enum
		{
			var attribute = (DescriptionAttribute)Attribute.GetCustomAttribute(typeof(T).GetField(value.ToString()), typeof(DescriptionAttribute));
			return attribute != null ? attribute.Description : value.ToString().ToLowerInvariant();
		}

		public static T FromDescription<T>(this string description) where T : struct, Enum
		{
			return Enum.GetValues(typeof(T)).Cast<T>().First(value => string.Equals(value.ToDescription(), description, StringComparison.OrdinalIgnoreCase));
		}
	}
}
