/*
 * A TextMeshPro label whose text setter stores a pattern instead of displaying it. On enable and
 * every frame, the label shows that pattern with "{0}" replaced by the number of gifts left when
 * more than one remains; otherwise it shows the localized SingularClaimKey text.
 */
using I2.Loc;
using TMPro;
using UnityEngine;

public class GiftsToClaimLabel : TextMeshProUGUI
{
	private Localize _localizer;
	private string paternLine = "Claim {0} more gift to get Gold!";

	public string SingularClaimKey = "GoldGifts_Desc02";

	public override string text
    {
        get
        {
			return base.text;
        }
        set
        {
            // An assigned value, for example from the Localize component, becomes the pattern. The
            // getter returns what is currently displayed.
            this.paternLine = value;
            this.UpdateLabel();
        }
    }

	protected override void Awake()
	{
		base.Awake();
		if (!this._localizer)
		{
			// Assumes a Localize component sits on the same object; AlwaysForceLocalize is
			// switched off on it.
			this._localizer = gameObject.GetComponent<Localize>();
			this._localizer.AlwaysForceLocalize = false;
		}
	}

	protected override void OnEnable()
	{
		base.OnEnable();
		UpdateLabel();
	}

	void Update()
	{
		UpdateLabel();
	}

	void UpdateLabel()
	{
		if (GoldGiftMeter.giftsToNextLevel > 1)
		{
			// With giftsToNextLevel at 3, the default pattern reads "Claim 3 more gift to get
			// Gold!".
			base.text = this.paternLine.Replace("{0}", GoldGiftMeter.giftsToNextLevel.ToString());
		}
		else
		{
			base.text = MonoService<LocalizationAssistant>.Instance.GetLocalized(SingularClaimKey);
		}

	}

}
