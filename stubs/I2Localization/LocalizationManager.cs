// Stand-in for I2 Localization (I2.Loc): terms come from the loaded language source; the build ships none, so a
// term has no data and its translation is the term itself.
using System.Collections.Generic;

namespace I2.Loc
{
	public class TermData
	{
		public string Translation;
	}

	public static class LocalizationManager
	{
		// The language source: term -> data for the current language (empty: no source is shipped).
		internal static readonly Dictionary<string, TermData> Source = new Dictionary<string, TermData>();

		public static TermData GetTermData(string term)
		{
			return term != null && Source.TryGetValue(term, out var data) ? data : null;
		}

		public static bool TryGetTermTranslation(string Term, out string Translation)
		{
			Translation = GetTermData(Term)?.Translation;
			return Translation != null;
		}

		public static string GetTermTranslation(string Term)
		{
			return TryGetTermTranslation(Term, out var translation) ? translation : Term;
		}
	}

	// The class I2 generates for script access to terms.
	public static class ScriptLocalization
	{
		public static string Get(string Term) => LocalizationManager.GetTermTranslation(Term);
	}

	public interface ILocalizationParamsManager
	{
		string GetParameterValue(string Param);
	}
}
