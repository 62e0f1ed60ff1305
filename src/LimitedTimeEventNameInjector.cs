/*
 * Writes the event-name localization key itself, untranslated, into an injected string reference,
 * listening under the assistant's event-name message and persisting across scene loads.
 */
using SharedCore;
using UnityEngine;

public class LimitedTimeEventNameInjector : ValueInjectorListener<ReferenceValue<string>>
{
	public string EventNameLocalizationKey = "EventName_LTLE";
	
	protected override void OnEnable()
	{
		_messageToListenForFallback = LimitedTimeEventAssistant.LocalizingEventNameEvent;
		DontDestroyOnLoad(gameObject);
		base.OnEnable();
	}

	protected override void InjectValue(ref ReferenceValue<string> value)
	{
		value.Value = EventNameLocalizationKey;
	}
}
