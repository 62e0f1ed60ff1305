/*
 * Sends a dialog-viewed analytics event, tagged with metricDialogType, each time the dialog's
 * button handler runs.
 */
using UnityEngine;

public class DialogPopup : MonoBehaviour
{
    [HideInInspector]
    public int metricDialogType = 1;
    
	void Start ()
	{
	    
	}

    public void OnDialogButtonPressed()
    {
        sendMetric();
    }

    private void sendMetric()
    {
        AnalyticsAssistant.Instance.RegisterEventMonitor<DialogViewedSentEvent>(metricDialogType);
    }
}
