using System;
using System.Collections.Generic;

/// <summary>
/// Dynamic label words: named callbacks that give the current text of a localization parameter. The game's
/// localization parameter manager asks these before the script translations.
/// </summary>
public static class DinaLabel
{
	public static readonly Dictionary<string, Func<string>> words = new Dictionary<string, Func<string>>();
}
