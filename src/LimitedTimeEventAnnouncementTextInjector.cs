/*
 * Fills an injected string reference with a translated announcement description, using the perfect
 * term when the bool data is true and the basic term otherwise.
 */
using I2.Loc;
using SharedCore;
using UnityEngine;

public class LimitedTimeEventAnnouncementTextInjector : ValueInjectorListener<ReferenceValue<string>, bool>
{
	public string LTLEBasicTerm = "LTLE_Announcement_DescBasic";
	public string LTLEPerfectTerm = "LTLE_Announcement_DescPerfect";

	protected override void OnEnable()
	{
		// Assigned before base.OnEnable runs, so that call already has this message name.
		_messageToListenForFallback = LTEAnnouncementPopup.LocalizingLTEAnnouncementEvent;
		DontDestroyOnLoad(gameObject);
		base.OnEnable();
	}
	
	protected override void InjectValue(ref ReferenceValue<string> value, bool data)
	{
		value.Value = LocalizationManager.GetTermTranslation(data ? LTLEPerfectTerm : LTLEBasicTerm);
	}
}
