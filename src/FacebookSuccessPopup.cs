using TMPro;
using UnityEngine;

public class FacebookSuccessPopup : MonoBehaviour
{
	/// <summary>
	/// Static, so it is set from outside this popup. OnDisable clears it, so the reward note shows
	/// only for the next showing.
	/// </summary>
	public static bool IsRewardLogin = false;

	public TextMeshProUGUI DescText;
	private string defaultText;
	public string RewardLocKey;

	void OnEnable()
	{
		this.UpdateSuccessText();
	}

	void OnDisable()
	{
		IsRewardLogin = false;

		// restore default success text
		this.DescText.text = defaultText;
	}

	/// <summary>
	/// This re-applies the reward note when IsRewardLogin becomes true after OnEnable, while the
	/// label still shows the default text.
	/// </summary>
	void Update()
	{
		// Hotfix for label when user signed out and run again without hitting the logout button
		if (IsRewardLogin && defaultText == this.DescText.text)
		{
			this.UpdateSuccessText();
		}
	}

	public void UpdateSuccessText()
	{
		// cache default text if not set
		if (string.IsNullOrEmpty(this.defaultText))
		{
			this.defaultText = this.DescText.text;
		}

		if (IsRewardLogin)
		{
			if (string.IsNullOrEmpty(this.RewardLocKey))
			{
				Log.Error("FacebookSuccessPopup.RewardLocKey is null");
				return;
			}
			this.DescText.text = this.defaultText + " " + MonoService<LocalizationAssistant>.Instance.GetLocalized(this.RewardLocKey);
		}
	}
}
