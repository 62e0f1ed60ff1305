/*
 * Thin wrappers that forward to string.Format and string.Concat unchanged.
 */
namespace SyleRex.TG.Tools
{
	public static class StringTool
	{
		public static string Format(string format, params object[] args)
		{
			return string.Format(format, args);
		}

		public static string Concat(params object[] parts)
		{
			return string.Concat(parts);
		}
	}
}
