/*
 * Links one named level setting to the first InputField or Dropdown found under this object,
 * reading and writing its value as text. The input field wins whenever both are present.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class EditableProperty : MonoBehaviour
{
	[HideInInspector]
	public string paramName;
	InputField inputField;
	Dropdown dropdown;

	void Awake()
	{
		inputField = transform.GetComponentInChildren<InputField>();
		dropdown = transform.GetComponentInChildren<Dropdown>();
		if(string.IsNullOrEmpty(paramName))
		{
			// Falls back to the GameObject's name, which LevelProperties then matches against
			// LevelData field names.
			paramName = gameObject.name;
		}
	}

	void OnDisable()
	{
		if(inputField != null)
		{
			// Clearing on disable means the dialog shows blank fields until values are set again.
			inputField.text = string.Empty;		
		}
		if(dropdown != null)
		{
			dropdown.value = 0;		
		}
	}

	public string GetValue()
	{
		if(inputField != null)
		{
			return inputField.text;
		}
		else if(dropdown != null)
		{
			// A dropdown's value is read as the caption text of its selected option, not as its
			// index.
			return dropdown.captionText.text;
		}
		return string.Empty;
	}

	public void SetValue(string value)
	{
		if(inputField != null)
		{
			inputField.text = value;
		}
		else if(dropdown != null)
		{
			var matchingOption = dropdown.options.FirstOrDefault(i => string.Equals(i.text, value));
			if(matchingOption != null) {
				dropdown.value = dropdown.options.IndexOf(matchingOption);
			}
			else {
				// A value with no matching option, null included, selects the first option.
				dropdown.value = 0;
			}
		}
	}
}
