/*
 * Shares a link to the Facebook feed when the attached Button is clicked. On enable, the name,
 * caption and description fields are swapped for localized text. OnClickShareLink checks that a
 * URL is set. If the user is logged in it shares at once; if not, it subscribes DoShareLink to the
 * login-success message and starts sign-in. DoShareLink unsubscribes itself before calling
 * FeedShare, so a later login does not share again, and OnDisable drops any pending subscription.
 */
using SharedCore;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class FacebookShareButton : MonoBehaviour
{
	public string ShareLinkUrl = string.Empty;
	public string ShareLinkName = string.Empty;
	public string ShareLinkCaption = string.Empty;
	public string ShareLinkDescription = string.Empty;

	void OnEnable()
	{
		// A missing URL is only logged here; OnClickShareLink refuses to share without it.
		if (string.IsNullOrEmpty(this.ShareLinkUrl))
		{
			Log.ErrorThreadSafe("FacebookShareButton ShareLinkUrl not set!");
		}

		// The localized result overwrites the field, so a later enable looks up the already
		// localized text, which is normally not a key and stays as it is.
		this.ShareLinkName = LocalizeText(this.ShareLinkName);

		this.ShareLinkCaption = LocalizeText(this.ShareLinkCaption);

		this.ShareLinkDescription = LocalizeText(this.ShareLinkDescription);
	}

	string LocalizeText(string value)
	{
		string text = value;
		// The whole value is tried as a key first; only when that fails is a single {key}
		// placeholder inside the text replaced.
		if (MonoService<LocalizationAssistant>.Instance.HasKey(value))
		{
			text = MonoService<LocalizationAssistant>.Instance.GetLocalized(value);
		}
		else
		{
			// search for {key} keywords in text
			int startIndex = value.IndexOf("{");
			int endIndex = value.IndexOf("}");

			if (startIndex >= 0 && endIndex > 0)
			{
				// IndexOf finds the first brace pair only. For "{share_title} now", startIndex is
				// 0 and endIndex is 12, so Substring(1, 11) yields "share_title".
				string keyWord = value.Substring(startIndex + 1, endIndex - startIndex - 1);
				string localizedKeyWord = MonoService<LocalizationAssistant>.Instance.HasKey(keyWord) ? MonoService<LocalizationAssistant>.Instance.GetLocalized(keyWord) : string.Empty;
				// If the keyword has no localization, or it localizes to an empty string, the text
				// keeps its braces unchanged.
				if (!string.IsNullOrEmpty(localizedKeyWord))
				{
					text = value.Replace("{" + keyWord + "}", localizedKeyWord);
				}
			}
		}
		// return value if there is no localization
		return text;
	}

	void OnDisable()
	{
		Messenger.RemoveListener("FacebookAssistant.OnFacebookLoginSuccess", DoShareLink);
	}

	public void OnClickShareLink()
	{
		if (string.IsNullOrEmpty(this.ShareLinkUrl))
		{
			Log.ErrorThreadSafe("FacebookShareButton ShareLinkUrl not set!");
			return;
		}

		if (!Facebook.Unity.FB.IsLoggedIn)
		{
			// When logged out, the share runs only after login succeeds. This listener is removed
			// when the share runs or in OnDisable.
			Messenger.RemoveListener("FacebookAssistant.OnFacebookLoginSuccess", this.DoShareLink);
			// Removing right before adding means repeated clicks before login completes leave one
			// subscription, so one share follows the login.
			Messenger.AddListener("FacebookAssistant.OnFacebookLoginSuccess", this.DoShareLink);
			MonoService<FacebookAssistant>.Instance.SignInFacebook();
		}
		else
		{
			DoShareLink();
		}
	}

	void DoShareLink()
	{
		Messenger.RemoveListener("FacebookAssistant.OnFacebookLoginSuccess", DoShareLink);
		// The share result is ignored; the callback does nothing.
		System.Action<bool> cb = delegate(bool result) {
		};
		MonoService<FacebookAssistant>.Instance.FeedShare(this.ShareLinkUrl, this.ShareLinkName, this.ShareLinkCaption, this.ShareLinkDescription, null, string.Empty, string.Empty, cb);
	}
}
