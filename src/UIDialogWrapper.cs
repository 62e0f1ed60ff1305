using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Lets a test act on an open dialog as a player would: find it by name, click one of its buttons.
/// </summary>
public class UIDialogWrapper
{
	readonly GameObject dialog;

	UIDialogWrapper(GameObject dialog)
	{
		this.dialog = dialog;
	}

	/// <summary>The active dialog object with this name (the wrapper finds no buttons when none is open).</summary>
	public static UIDialogWrapper GetDialogByName(string name)
	{
		return new UIDialogWrapper(GameObject.Find(name));
	}

	/// <summary>
	/// Clicks the dialog's active button whose object is named buttonName or whose label reads it;
	/// false when there is none.
	/// </summary>
	public bool ClickButton(string buttonName)
	{
		if (!dialog)
			return false;
		var button = dialog.GetComponentsInChildren<Button>().FirstOrDefault(b => b.name == buttonName ||
			b.GetComponentsInChildren<Text>().Any(t => t.text == buttonName));
		if (!button)
			return false;
		button.onClick.Invoke();
		return true;
	}
}
