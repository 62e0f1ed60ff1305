using SharedCore;
using UnityEngine;

public class LimitedTimeEventRegionNameInjector : ValueInjectorListener<ReferenceValue<string>>
{
	/// <summary>
	/// A key, not display text; it is injected untranslated.
	/// </summary>
	public string RegionNameLocalizationKey = "RegionName_LTLE";
	
	protected override void OnEnable()
	{
		_messageToListenForFallback = WorldRegionProgressLimitedTimeEvent.LimitedTimeEventRegionNameSetEvent;
		
		DontDestroyOnLoad(gameObject);

		base.OnEnable();
	}

	/// <summary>
	/// Renaming happens only while the event map is shown, because this listener stays subscribed
	/// even when injection should not apply.
	/// </summary>
	protected override bool DetectInjectionRequirementsMet()
	{
		// Basically we want to limit the cases when this injector may be invoked. We only want the limited time event regions 
		// to be renamed in the worldmap, we DON'T want them to be renamed anywhere else. In contrast to the fact that when a 
		// value injectors is turned off we keep on listening for messages.
		return LimitedTimeEventAssistant.IsOnEventMap;
	}

	protected override void InjectValue(ref ReferenceValue<string> value)
	{
		value.Value = RegionNameLocalizationKey;
	}
}
