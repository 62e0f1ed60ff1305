/*
 * Start initializes OneSignal with a notification-opened handler, then begins two independent
 * flows. One coroutine waits up to MaxWaitTimeToSetTag seconds for the backend and tags the player
 * with the cached primary id. The other flow starts once OneSignal reports ids and registers the
 * analytics monitor for notification permission. Whether push was ever enabled is inferred from a
 * non-empty push token in the ids callback.
 */
using UnityEngine;
using SharedCore;
using System.Collections.Generic;
using System.Collections;
using System;
using System.Text;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using UnityEngine.Networking;

/// <summary>
/// OneSignal Assistant is a Game service that initializes push notifications
/// and tags the player with the backend's primary id.
/// </summary>
public class OneSignalAssistant : MonoService<OneSignalAssistant>
{
  #region Public Properties And Editors

    protected const string OneSignalAppId_Dev = "ONESIGNAL_APP_ID_DEV";
    protected const string OneSignalAppId_Prod = "ONESIGNAL_APP_ID_PROD";

    protected const string PQIDKey = "fingerprint_primary_id";

    public bool PushNotificationsEverEnabled { get; private set; }
    public bool PushNotificationStatusKnown { get; private set; }

    protected System.Action _oneSignalPushEnabledQueryCallback = null;
    #endregion

    protected void Start()
    {
        string appId = OneSignalAppId_Dev;
        appId = OneSignalAppId_Prod;

        OneSignal.StartInit(appId)
                 .HandleNotificationOpened(HandleNotificationOpened)
                 .EndInit();
               
                 
        StartCoroutine(DelayPqIdTagAssignment());
        // Once OneSignal tells whether push is allowed, the answer goes to analytics.
        CheckPushNotificationsEverEnabled(() => StartCoroutine(DelayPermissionEvaluation()));
    }

    private IEnumerator DelayPermissionEvaluation()
    {
        // Polls once per frame with no time limit until an analytics service exists.
        while (!MonoService<AnalyticsAssistant>.HasInstance())
        {
            yield return null;
        }

        MonoService<AnalyticsAssistant>.Instance.RegisterEventMonitor<NotificationPermissionEvent>();
    }

    public float MaxWaitTimeToSetTag = 20f;
    private IEnumerator DelayPqIdTagAssignment()
    {
        float totalWaitTime = 0f;
        // This uses scaled frame time. At 30 fps, about 600 frames pass before the 20 second
        // limit, and a backend that comes up later gets no tag.
        while (!BackendService.IsInit && totalWaitTime < MaxWaitTimeToSetTag)
        {
            totalWaitTime += Time.deltaTime;
            yield return null;
        }

        // The tag is sent only when the backend is up and a cached primary id exists in
        // PlayerPrefs.
        if (BackendService.IsInit && PlayerPrefs.HasKey("CachedPQID"))
        {
            OneSignal.SendTag(PQIDKey, PlayerPrefs.GetString("CachedPQID"));
        }
    }

    public void CheckPushNotificationsEverEnabled(System.Action callback = null)
    {
        // Removing the handler before adding it keeps exactly one subscription, however often this
        // is called.
        OneSignal.idsAvailableDelegate -= ReactToIdsAvailableDelegate;
        OneSignal.idsAvailableDelegate += ReactToIdsAvailableDelegate;

        if (callback != null)
        {
            // Callbacks are combined, so all callers waiting for the same answer are invoked
            // together.
            _oneSignalPushEnabledQueryCallback += callback;
        }
        OneSignal.IdsAvailable();
    }

    protected void ReactToIdsAvailableDelegate(string id, string token)
    {
      PushNotificationStatusKnown = true;
        PushNotificationsEverEnabled = !string.IsNullOrEmpty(token);

        if (_oneSignalPushEnabledQueryCallback != null)
        {
            _oneSignalPushEnabledQueryCallback.Invoke();
        }
        // The callbacks are cleared after they run, so a later ids report does not invoke them
        // again.
        _oneSignalPushEnabledQueryCallback = null;
    }

    protected static void HandleNotificationOpened(OSNotificationOpenedResult result) {}
}
