/*
 * Fills the help-a-friend popup's text with a localized message naming the friend taken from
 * LeaderboardPopup.m.helpingFriend, and sends that text on when the help button is pressed. Setup
 * runs in Start and again 0.1 s after each enable until a translated message has been set.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class HelpAFriend : MonoBehaviour
{
	public TextMeshProUGUI HelpFriendDescription;

    string localizedDescrip= string.Empty;
    string userName = string.Empty;

    public string localizeDescriptionKey = "???";

    bool doneSetup;

    void Start()
    {
        DoSetup();
    }

    void OnEnable()
    {
        doneSetup = false;
        // OnEnable runs before Start, so the first time the popup appears Start does the setup at
        // once and the delayed call returns early; on later enables, only the delayed call runs.
        Invoke("DoSetup", 0.1f);
    }

    void DoSetup()
    {
        if(doneSetup)
        {
                return;
        }
        if (LeaderboardPopup.m != null)
        {
            if (LeaderboardPopup.m.helpingFriend != null)
            {
                string fromUserName = LeaderboardPopup.m.helpingFriend.Name.text;
                if (!string.IsNullOrEmpty(fromUserName))
                {
                    userName = fromUserName;
                    SetupDescriptionMessage(userName);
                }
            }
        }     
    }

    public void SetupDescriptionMessage(string fromUserName)
    {
        //explains the gold request
        string langAppropriateDescription = I2.Loc.LocalizationManager.GetTermTranslation(localizeDescriptionKey);
        // The term is used as a format string with the friend's name as argument {0}.
        langAppropriateDescription = string.Format(langAppropriateDescription, fromUserName);
        // An empty translation formats to empty: the English fallback is shown and doneSetup stays
        // false, so a later DoSetup tries again.
        if (langAppropriateDescription == string.Empty)
        {
            langAppropriateDescription = fromUserName + " requested gold!";
            Log.Error("missing i2 translation key entry =" + localizeDescriptionKey);
        }
        else
        {
            doneSetup = true;
        }

        Log.Warning("descriptText =" + langAppropriateDescription);
        localizedDescrip = langAppropriateDescription;
        HelpFriendDescription.text= langAppropriateDescription;

    }

    public void OnHelpFriendClicked()
    {
        if (LeaderboardPopup.m != null)
        {
            if (LeaderboardPopup.m.helpingFriend != null)
            {
                // Passes on the text last shown, which is empty if setup never succeeded.
                LeaderboardPopup.m.OnHelpFriendClicked(localizedDescrip);
            }
        }
    }

    //close
    public void OnCloseClicked()
    {
        MonoService<UIAssistant>.Instance.HidePage("HelpAFriendPopup", false, false);
    }
    
}
