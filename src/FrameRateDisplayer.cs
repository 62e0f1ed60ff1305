/*
 * Shows the frame rate computed by FrameRateCounter on a TextMeshPro label, but only while it is
 * below DisplayFrameRateBelow; otherwise the label is hidden. The component subscribes to the
 * counter's interval callback while enabled.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class FrameRateDisplayer : FrameRateCounter
{

    const string fpsLabel = "{0:2}</color> FPS \n{1:2} <#8080ff>MS";

    private TextMeshProUGUI m_TextMeshPro;

    public int DisplayFrameRateBelow = 40;

    //recording
    public bool RecordFramerateLog = false;

    private Transform m_frameCounter_transform;

    protected virtual void Awake()
    {
        // A value of -1 asks Unity for the platform's default frame rate, so a previously set
        // target does not cap the measured values.
        Application.targetFrameRate = -1;

        // Cache the TextMeshPro component.
        m_TextMeshPro = GetComponent<TextMeshProUGUI>();
        m_TextMeshPro.enableWordWrapping = false;
        m_TextMeshPro.fontSize = 24;
        m_TextMeshPro.isOverlay = true;
    }

    protected void OnEnable()
    {
        OnUpdateInterval += ReactToFrameRateCalculation;
    }

    protected void OnDisable()
    {
        OnUpdateInterval -= ReactToFrameRateCalculation;
    }

    protected void ReactToFrameRateCalculation()
    {
        if (FPS < DisplayFrameRateBelow)
        {
            // Converts to milliseconds per frame, with a tiny floor to avoid dividing by zero. For
            // example, 25 FPS gives 40 ms and a yellow label, and 8 FPS gives 125 ms and a red
            // label.
            float FrameMilliseconds = 1000.0f / Mathf.Max(FPS, 0.00001f);

            string color = "<color=green>";
            if (FPS < 30)
                color = "<color=yellow>";
            if (FPS < 10)
                color = "<color=red>";

            // Display it
            m_TextMeshPro.SetText(color + fpsLabel, FPS, FrameMilliseconds);

            if (!m_TextMeshPro.enabled)
                m_TextMeshPro.enabled = true;
        }

        else if (m_TextMeshPro.enabled)
            m_TextMeshPro.enabled = false;
    }
}
