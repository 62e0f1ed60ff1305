/*
 * Shows a toast with a localized message about sent gifts. For one recipient, "{0}" is replaced by
 * the name; for more than one, by the count.
 */
using TMPro;
using UnityEngine;

public class SendGiftToast : MonoBehaviour
{
    public const string SendGiftToastEvent = "SendGiftToastEvent";

    public TextMeshProUGUI Text;
    public string SendOneFriendKey;
    public string SendManyFriendKey;

    private string sendOne;
    private string sendMany;

    public void Show(int numSent, string name = "")
    {
        // update text on show because language may change when in game
        if (string.IsNullOrEmpty(sendOne))
        {
            sendOne = MonoService<LocalizationAssistant>.Instance.GetLocalized(SendOneFriendKey);
        }
        if (string.IsNullOrEmpty(sendMany))
        {
            sendMany = MonoService<LocalizationAssistant>.Instance.GetLocalized(SendManyFriendKey);
        }

        // numSent 3 gives the many-friends text with "3"; numSent 1 or 0 gives the one-friend text
        // with the name, which may be empty.
        Text.text = (numSent > 1) ? sendMany.Replace("{0}", numSent.ToString()) : sendOne.Replace("{0}", name);
        gameObject.SetActive(true);
    }

    public void OnHide()
    {
        // Hiding only deactivates the object, so the cached strings stay for the next Show.
        gameObject.SetActive(false);
    }
}
