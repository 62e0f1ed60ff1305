using System;
using System.Collections.Generic;
using System.Linq;
using I2.Loc;
using TMPro;
using UnityEngine;

/// <summary>
/// The game's localization: texts come from I2's language source; fonts for languages that need
/// their own come from asset bundles (AdditionalFontLoader_TextMeshPro) and go on the localized
/// TextMeshPro texts.
/// </summary>
public class TBLocalizationAssistant : LocalizationAssistant
{
	[Serializable]
	public class LanguageFontAssociation
	{
		public string Language;
		public string FontName;
		[NonSerialized] public AssetBundle Bundle;
		[NonSerialized] public TMP_FontAsset FontAsset;
	}

	/// <summary>The language the game shows (I2's language name).</summary>
	public string language = "English";

	readonly List<LanguageFontAssociation> fonts = new List<LanguageFontAssociation>();

	public static bool IsEnglish
	{
		get
		{
			var self = Instance as TBLocalizationAssistant;
			return !self || self.language == "English";
		}
	}

	public override string GetLocalized(string key)
	{
		return LocalizationManager.GetTermTranslation(key);
	}

	public override bool HasKey(string key)
	{
		return LocalizationManager.GetTermData(key) != null;
	}

	public void LoadAuxiliaryLanguageFontAssociations(LanguageFontAssociation[] associations, bool applyNow)
	{
		fonts.AddRange(associations);
		if (applyNow)
			ApplyFonts();
	}

	public void UnloadLanguageFontAssociations(LanguageFontAssociation[] associations, bool applyNow)
	{
		fonts.RemoveAll(associations.Contains);
		if (applyNow)
			ApplyFonts();
	}

	void ApplyFonts()
	{
		var association = fonts.LastOrDefault(f => f.Language == language && f.FontAsset);
		if (association == null)
			return;
		foreach (var localized in FindObjectsOfType<Localize>())
		{
			var text = localized.GetComponent<TMP_Text>();
			if (text)
				text.font = association.FontAsset;
		}
	}
}
