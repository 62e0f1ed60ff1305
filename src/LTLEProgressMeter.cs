using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A progress bar of an event announcement: filled by levels done out of the levels needed, with
/// the count as text.
/// </summary>
public class LTLEProgressMeter : MonoBehaviour
{
    public Image Fill;
    public Text Label;

    public void SetMeter(int current, int max)
    {
        if (Fill)
            Fill.fillAmount = max > 0 ? Mathf.Clamp01(current / (float)max) : 0f;
        if (Label)
            Label.text = current + "/" + max;
    }
}
