// Stand-in for I2 Localization (I2.Loc): terms come from the language source, the text asset "I2Languages" (lines of
// Key,English after a header; assets/Resources/I2Languages.csv); a term it lacks has no data and its translation is
// the term itself.
using System.Collections.Generic;
using System.Linq;

namespace I2.Loc
{
	public class TermData
	{
		public string Translation;
	}

	public static class LocalizationManager
	{
		// The language source: term -> data for the current language, read when first asked.
		static Dictionary<string, TermData> source;

		static Dictionary<string, TermData> Source => source ??= Load();

		static Dictionary<string, TermData> Load()
		{
			var terms = new Dictionary<string, TermData>();
			var asset = UnityEngine.Resources.Load<UnityEngine.TextAsset>("I2Languages");
			foreach (var line in asset != null ? asset.text.Split('\n').Skip(1) : new string[0])
			{
				int comma = line.IndexOf(',');
				if (comma > 0)
					terms[line.Substring(0, comma)] = new TermData { Translation = line.Substring(comma + 1).TrimEnd('\r') };
			}
			return terms;
		}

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
