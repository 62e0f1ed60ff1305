using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A label showing one value: a static field or property named "Type.Member"
/// (e.g. "SaveConflictPopup.CurrentSave_Date"), "gold" for the hard currency, or any other name
/// as a profile item (e.g. "life"). RefreshAll updates every enabled counter.
/// </summary>
public class ItemCounter : MonoBehaviour
{
	static readonly List<ItemCounter> counters = new List<ItemCounter>();

	public string item = "life";
	public Text label;

	public static void RefreshAll()
	{
		foreach (var counter in counters.ToArray())
			counter.Refresh();
	}

	void OnEnable()
	{
		counters.Add(this);
		Refresh();
	}

	void OnDisable()
	{
		counters.Remove(this);
	}

	void Refresh()
	{
		if (!label)
			label = GetComponent<Text>();
		if (label)
			label.text = Value();
	}

	string Value()
	{
		int dot = item.LastIndexOf('.');
		if (dot > 0)
		{
			var type = Type.GetType(item.Substring(0, dot));
			var name = item.Substring(dot + 1);
			const BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static;
			var field = type != null ? type.GetField(name, flags) : null;
			var property = type != null && field == null ? type.GetProperty(name, flags) : null;
			var value = field != null ? field.GetValue(null) : property != null ? property.GetValue(null) : null;
			return value != null ? value.ToString() : string.Empty;
		}
		if (!MonoService<ProfileAssistant>.HasInstance() || MonoService<ProfileAssistant>.Instance.LocalProfile == null)
			return string.Empty;
		var profile = MonoService<ProfileAssistant>.Instance.LocalProfile;
		return (item == "gold" ? profile.HardCurrencyAmount : profile[item]).ToString();
	}
}
