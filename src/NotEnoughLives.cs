using System;

/// <summary>
/// The page shown when a level is started with no lives left. Refill fills the lives for gold; with too little gold
/// the store opens, and on leaving it the refill is tried again (or the page comes back).
/// </summary>
public class NotEnoughLives : CPanel
{
	/// <summary>Gold a full refill of lives costs.</summary>
	public int RefillPrice = 12;

	public void OnRefillButtonClick()
	{
		if (MonoService<ProfileAssistant>.Instance.LocalProfile.HardCurrencyAmount >= RefillPrice)
		{
			Refill();
			return;
		}
		Action goBack = () =>
		{
			if (MonoService<ProfileAssistant>.Instance.LocalProfile.HardCurrencyAmount >= RefillPrice)
				Refill();
			else
				MonoService<UIAssistant>.Instance.ShowPreviousPage();
		};
		MonoService<UIAssistant>.Instance.ShowPage("Store", goBack);
	}

	void Refill()
	{
		MonoService<ProfileAssistant>.Instance.LocalProfile.HardCurrencyAmount -= RefillPrice;
		MonoService<SessionAssistant>.Instance.RefillLives();
		MonoService<ProfileAssistant>.Instance.SaveLocalProfile(null);
		MonoService<UIAssistant>.Instance.ShowPage("LevelSelectedPopup");
	}
}
