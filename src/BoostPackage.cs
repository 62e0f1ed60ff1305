/*
 * Shows one boost bundle for sale and buys it with hard currency. SetPackage stores the price,
 * amount, boost type and color and fills the labels. The buy button then either buys at once or
 * opens the Store page with a callback. That callback retries the purchase when the player comes
 * back, or returns to the previous page if the balance still falls short.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Boost package.
/// BoostScreen
/// </summary>
public class BoostPackage : MonoBehaviour
{
    public TMPro.TextMeshProUGUI Price;
	public TMPro.TextMeshProUGUI Amount;
	public Image BoostIcon;

	int			  _price;
	int			  _amount;
	Boosts.Boost  _boostType;
	TBCharacter.ECharacter _boostColor;

	/// <summary>
	/// Sets the package.
	/// </summary>
	/// <param name="price">Price.</param>
	/// <param name="amount">Amount.</param>
	/// <param name="boostIcon">Boost icon.</param>
	public void SetPackage(int price, int amount, Sprite boostIcon, Boosts.Boost boostType, TBCharacter.ECharacter boostColor)
    {
        _price = price;
        _amount = amount;
        Price.text = _price.ToString();
        Amount.text = "x" + _amount.ToString();
        BoostIcon.sprite = boostIcon;

        _boostType = boostType;
        _boostColor = boostColor;
    }

    public void OnBuyButtonPress()
    {
        if (MonoService<ProfileAssistant>.Instance.LocalProfile.HardCurrencyAmount >= _price)
        {
            BuyBoost();
        }
        else
        {
			System.Action goBack = delegate {
				// Checked again because this runs after the Store page, where the balance may have
				// grown since the first check.
				if (MonoService<ProfileAssistant>.Instance.LocalProfile.HardCurrencyAmount >= _price)
				{
					BuyBoost();
				}
				else
				{
					MonoService<UIAssistant>.Instance.ShowPreviousPage();
				}
			};

			MonoService<UIAssistant>.Instance.ShowPage("Store", goBack);
		}
    }

    void BuyBoost ()
    {
        // Analytics
		MonoService<AnalyticsAssistant>.Instance.RegisterEventMonitor<BoostsPurchasedEvent>(_boostType, _amount, _price);

		// Currency is deducted and the vault adjusted before the profile is saved, so the saved
		// profile holds both changes.
		MonoService<ProfileAssistant>.Instance.LocalProfile.HardCurrencyAmount -= _price;
		Boosts.BoostsAssistant.AdjustBoostVaultAmount(_boostType, _boostColor, _amount);

		MonoService<ProfileAssistant>.Instance.SaveLocalProfile(null);

		var boost = MonoService<Boosts.BoostsAssistant>.Instance.GetBaseBoost(_boostType);

		if (boost) {
			boost.BuyBoost();
		}

		// The boost screen is hidden and the amount-changed message is sent only after the
		// purchase is stored, so listeners read the new amounts.
		LevelStartDescription.ShowBoostScreen(false);
		SharedCore.Messenger.Broadcast(Boosts.BoostsAssistant.OnBoostAmountChanged);
    }
}
