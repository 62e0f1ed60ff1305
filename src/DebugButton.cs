/*
 * Broadcasts the given message once the button has been clicked RequiredClicks times, passing the
 * optional Text so listeners can write to it. Enabling or disabling resets the count and restores
 * the text captured in Awake.
 */
using SharedCore;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class DebugButton : MonoBehaviour
{
    private int clickCount;

    public Text OptionalOutputText;

    private string origOutputText;

    public int RequiredClicks = 5;

    private void Awake()
    {
        if (OptionalOutputText != null)
        {
            origOutputText = OptionalOutputText.text;
        }
    }

    private void OnEnable()
    {
        clickCount = 0;
        if (OptionalOutputText != null)
        {
            OptionalOutputText.text = origOutputText;
        }
    }

    private void OnDisable()
    {
        clickCount = 0;
        if (OptionalOutputText != null)
        {
            OptionalOutputText.text = origOutputText;
        }
    }

    public void OnClick(string message)
    {
        clickCount++;
        // With RequiredClicks 5, click 5 and every later click broadcast until the object is
        // disabled.
        if (clickCount >= RequiredClicks)
        {
            Messenger.Broadcast(message, OptionalOutputText);
        }
    }
}
