/*
 * When enabled, fills a Text component with every cached SrDebugger log entry, each followed by a
 * blank line. The text is a snapshot taken at enable time. Entries logged later appear only after
 * the object is disabled and enabled again.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Diagnostics.CodeAnalysis;
using System.Text;

[SuppressMessage("ReSharper", "InconsistentNaming")]
[RequireComponent(typeof(Text))]
public class SrDebuggerPerformanceTextDisplay : MonoBehaviour
{
    public Text TextDisplay;

    private void OnEnable()
    {
        // Falls back to the Text on this object, which RequireComponent ensures is present.
        if (!this.TextDisplay)
        {
            this.TextDisplay = this.GetComponent<Text>();
        }

        StringBuilder builder = new StringBuilder();
        // Shows no entries until an SrDebuggerAnalyticsProcessor has been constructed, since LogCache is
        // null before that.
        if (SrDebuggerAnalyticsProcessor.LogCache != null)
        {
            foreach (String log in SrDebuggerAnalyticsProcessor.LogCache)
            {
                builder.Append(log);
                builder.Append(Environment.NewLine);
                builder.Append(Environment.NewLine);
            }
        }

        // The whole text is replaced, so it is empty when there are no entries.
        this.TextDisplay.text = builder.ToString();
    }
}
