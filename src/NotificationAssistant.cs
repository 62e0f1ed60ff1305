/*
 * Schedules and cancels local Android notifications through the SimpleAndroidNotifications
 * manager, passing the delay from now until the requested time along with a fixed colour. A time
 * in the past gives a negative delay.
 */
using System;
using System.Collections.Generic;

using UnityEngine;


public class NotificationAssistant : MonoService<NotificationAssistant>
{
    public const string NotificationIdKey = "NotificationId";

    protected override void Awake()
    {
        base.Awake();
    }

    public void Cancel(int id)
    {
        Assets.SimpleAndroidNotifications.NotificationManager.Cancel(id);
        
    }

	
    public void ScheduleNotification(DateTime time, string title, string text, int id, IDictionary<string, string> userData = null)
    {
		Assets.SimpleAndroidNotifications.NotificationManager.SendCustom(
			time - DateTime.Now, 
			title, 
			text, 
			new Color(0.02f, 0.59f, 0.83f),
			id, 
			"anp_brecky"
		);
    }
}
