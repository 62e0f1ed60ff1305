/*
 * Static entry points for creating, reading, updating and cancelling push notifications, each
 * delegating to NotificationController. Except for the list loaders and the cache read, each
 * method first checks whether the Sonar settings are flagged incorrect. If they are, it reports a
 * configuration exception through the fail handler without calling the controller, and when that
 * handler is null the call ends silently. Results and other errors reach the caller through the
 * handlers passed on to the controller.
 */
#region Namespaces

using System;
using System.Collections.Generic;
using SyleRex.TG.Core.Enums;
using SyleRex.TG.Core.Exceptions;
using SyleRex.TG.Mediator;
using UnityEngine;

#endregion

namespace SyleRex.TG
{
    public static class TGNotifications
    {
        #region Create notifications

        public static void CreateGlobalNotification(TGNotificationToSend tgNotification, List<string> userIds, Action<TGGlobalPushNotification> callback, Action<Exception> fail)
        {
            if (NotificationController.SonarSettingIncorrect)
            {
                if (fail != null)
                    fail(GetSonarConfigError());
                return;
            }

            // Only the notification's fields and the receiver list are passed on, and a null
            // notification throws NullReferenceException here.
            NotificationController.CreateGlobalNotification(tgNotification.Title, tgNotification.Message, tgNotification.Time,
                tgNotification.Url, tgNotification.Data, userIds, callback, fail);
        }

        public static void CreateNotification(TGNotificationToSend tgNotification, Action<TGSinglePushNotification> callback, Action<Exception> fail)
        {
            CreateNotification(tgNotification, null, callback, fail);
        }

        public static void CreateNotification(TGNotificationToSend tgNotification, string userId, Action<TGSinglePushNotification> callback,
            Action<Exception> fail)
        {
            if (NotificationController.SonarSettingIncorrect)
            {
                if (fail != null)
                    fail(GetSonarConfigError());
                return;
            }

            // userId may be null, as the two-argument overload passes it.
            NotificationController.CreateNotification(tgNotification.Title, tgNotification.Message, tgNotification.Time,
                tgNotification.Url, tgNotification.Data, userId, callback, fail);
        }

        /// <summary>
        /// Returns EmptySonarConfigException when the settings are flagged empty and
        /// BadSonarConfigException otherwise. It returns null when the settings are not flagged
        /// incorrect, a case the callers here don't reach because they check first.
        /// </summary>
        private static Exception GetSonarConfigError()
        {
            if (NotificationController.SonarSettingIncorrect)
            {
                if (NotificationController.SonarSettingEmpty)
                    return new EmptySonarConfigException();
                return new BadSonarConfigException();
            }
            return null;
        }

        #endregion

        #region Manage notifications

        public static List<TGSinglePushNotification> GetCachedNotificationList()
        {
            return NotificationController.Notifications;
        }


        public static void GetNotificationList(Action<List<TGSinglePushNotification>> callback, Action<Exception> fail)
        {
            GetNotificationList(null, callback, fail);
        }

        /// <summary>
        /// Unlike the create, get, update and cancel calls, this goes to the controller without the
        /// Sonar settings check.
        /// </summary>
        public static void GetNotificationList(string userId, Action<List<TGSinglePushNotification>> callback, Action<Exception> fail)
        {
            NotificationController.LoadNotifications(userId, callback, fail);
        }

        public static void GetNotificationFromServer(string notificationId, Action<TGPushNotification> callback, Action<Exception> onFail)
        {
            if (NotificationController.SonarSettingIncorrect)
            {
                if (onFail != null)
                    onFail(GetSonarConfigError());
                return;
            }
            
            NotificationController.GetNotificationFromServer(notificationId, callback, onFail);
        }

        public static void UpdateNotification(TGNotificationUpdate notificationUpdate, Action<TGSinglePushNotification> callback, Action<Exception> onFail)
        {
            if (NotificationController.SonarSettingIncorrect)
            {
                if (onFail != null)
                    onFail(GetSonarConfigError());
                return;
            }

            NotificationController.UpdateNotification(notificationUpdate, callback, onFail);
        }

        public static void CancelNotification(TGSinglePushNotification notification, Action callback, Action<Exception> onFail)
        {
            if (NotificationController.SonarSettingIncorrect)
            {
                if (onFail != null)
                    onFail(GetSonarConfigError());
                return;
            }
            
            NotificationController.CancelNotification(notification, callback, onFail);
        }

        #endregion
    }
}
