using UnityEngine;
using System.Collections;

public class BtnMeetTheBudsEnabler : MonoBehaviour
{
    public GameObject button;

    public int UnlockLevel = 16;
	
	/// <summary>
	/// Listeners exist only while enabled and are removed in OnDisable. The button shows when
	/// MaxLevel is strictly above UnlockLevel (17 or more with the default 16) or the saved flag is
	/// already set.
	/// </summary>
	void OnEnable ()
	{
        // start to show the button after watching the trailer

        SharedCore.Messenger.AddListener ("OpenedWatchTrailer", WatchTrailerPoppedUp);
        SharedCore.Messenger.AddListener ("ClosedWatchTrailer", EnableButton);

        // show the button based on the right conditions
        if (MonoService<ProfileAssistant>.Instance.LocalProfile.MaxLevel > UnlockLevel  || 
            MonoService<ProfileAssistant>.Instance.LocalProfile.MeetTheBudsEnabled ) {
			
            EnableButton();
		}
		else {
			button.SetActive(false);
		}
	    
    }

    void OnDisable()
    {
        SharedCore.Messenger.RemoveListener("OpenedWatchTrailer", WatchTrailerPoppedUp);
        SharedCore.Messenger.RemoveListener("ClosedWatchTrailer", EnableButton);
    }
	
	void EnableButton()
	{
        button.SetActive(true);

        SetMeetTheBudsEnabled();

    }

    void WatchTrailerPoppedUp() {

        StartCoroutine(SaveMeetTheBudsEnabledNextFrame());
    }

    // attend to the possible bug when buttons get enabled before the popup gets closed
    // so that the button get enabled after watching th trailer for the first time
    IEnumerator SaveMeetTheBudsEnabledNextFrame() {

        // Waits one frame before setting the flag, so the button's appearance is not tied to the
        // popup opening.
        yield return 0;

        SetMeetTheBudsEnabled();
    }

    void SetMeetTheBudsEnabled() {

        // Writes the profile only when the flag changes, so repeated calls skip the save.
        if (MonoService<ProfileAssistant>.Instance.LocalProfile.MeetTheBudsEnabled == false) {
            MonoService<ProfileAssistant>.Instance.LocalProfile.MeetTheBudsEnabled = true;
            MonoService<ProfileAssistant>.Instance.SaveLocalProfile(null);
        }
    }
}
