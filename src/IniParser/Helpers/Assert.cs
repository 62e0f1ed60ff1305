/*
 * Holds one helper that reports whether a string contains no space character.
 */
namespace IniParser.Helpers
{
    internal static class Assert
    {
        internal static bool StringHasNoBlankSpaces(string s)
        {
            return !s.Contains(" ");
        }
    }
}
