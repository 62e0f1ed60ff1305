using System;
using System.Collections.Generic;

using EVDEFEN.Model;
using EVDEFEN.Net;
using SyleRex.TG.Core.Model.Requests;
using ServiceInfo = SyleRex.TG.Core.Model.ServiceInfo;
using CreateNotificationResponse = SyleRex.TG.Core.Model.Responses.Sonar.CreateNotificationResponse;

namespace EVDEFEN
{
    // Sonar client provides all operations to work with sonar - notification service of EVDEFEN.
    // This service allows to create, retrieve or cancel notifications that can be scheduled
    // either to some point in time or to some event.
    public class StatefulSonarClient : StatefulClientBase
    {


        // Stateless client reference
        private readonly StatelessSonarClient client;

        /// <summary>
        /// Constructs new sonar access point with specified client parameters.
        /// </summary>
        /// <param name="environment">Contains URIs to various API end points</param>
        /// <param name="policy">Client's retry policy for failed requests and reauthorization process</param>
        /// <param name="stateManagerMediator">Mediator to access state of the client</param>
        internal StatefulSonarClient(IEnvironment environment, IRetryPolicy policy, IStateManagerMediator stateManagerMediator) : base(policy, stateManagerMediator)
        {
            // This class adds credential checks, the request queue and callback wrapping. All
            // network calls go through this stateless client. The app id and token are read from
            // cm on every call, not stored here.
            client = new StatelessSonarClient(environment.Sonar);
        }

        /// <summary>
        /// Provides information about sonar service version and other related details. This method is the only one
        /// that can be called outside of client context, its availability does not depend on whether
        /// user is logged or not.
        /// </summary>
        /// <returns>Information about sonar service version</returns>
        public TGResponse<ServiceInfo> GetServiceInfo()
        {
            // There is no credential check, so this call works before login and after the token
            // has expired.
            return client.GetServiceInfo();
        }

        /// <summary>
        /// Creates new notification that can be scheduled either to some point in time or to some event. This method
        /// will block until response is send from service.
        /// </summary>
        /// <param name="notificationRequest">Description of notification that will be created by the service</param>
        /// <returns>Unique identifier of the remote notification</returns>
        public TGResponse<CreateNotificationResponse> CreateNewNotification(NotificationCreating notificationRequest)
        {
            // The check runs before cm.Jwt is read, so the request carries whatever token the
            // check leaves in place. Swapping these two lines would read the token too early.
            EnsureCredentialsAreValid();
            return client.CreateNewNotification(notificationRequest, cm.AppId, cm.Jwt);
        }

        /// <summary>
        /// Obtains single notification from the service. This method will block until response is received from service.
        /// </summary>
        /// <param name="notificationId">Unique identifier of immediate notification</param>
        /// <returns>Details about notification that are stored by the service</returns>
        public TGResponse<RetrievedNotification> RetrieveSingleNotification(string notificationId)
        {
            EnsureCredentialsAreValid();
            return client.RetrieveSingleNotification(notificationId, cm.AppId, cm.Jwt);
        }

        /// <summary>
        /// Obtains list of user's notifications from the service. This method will block until response is received
        /// from the service.
        /// </summary>
        /// <param name="limit">Maximal number of notifications to be returned. Must be in range form 0 to 50</param>
        /// <param name="offset">Offset from the beginning of the list of persisted notifications</param>
        /// <returns>List of user's notifications stored by the service</returns>
        public TGResponse<RetrievedNotificationsList> RetrieveNotificationsList(int limit, int offset)
        {
            EnsureCredentialsAreValid();
            // The app id comes before the paging values here, unlike the single-notification
            // calls. Neither limit nor offset is range-checked in this class.
            return client.RetrieveNotificationsList(cm.AppId, limit, offset, cm.Jwt);
        }

        /// <summary>
        /// Cancels notification to not be send any more. This method will block until response is received from service.
        /// </summary>
        /// <param name="notificationId">Unique identifier of immediate notification</param>
        /// <returns>Empty string body on success</returns>
        public TGResponse<string> CancelNotification(string notificationId)
        {
            EnsureCredentialsAreValid();
            return client.CancelNotification(notificationId, cm.AppId, cm.Jwt);
        }

        /// <summary>
        /// Provides information about sonar service version and other related details. This method is the only one
        /// that can be called outside of client context, its availability does not depend on whether
        /// user is logged or not.
        /// </summary>
        /// <param name="callback">Callback that will handle server response asynchronously</param>
        public void GetServiceInfo(ServiceInfoRequest request, AsyncCallback<ServiceInfo> callback = null)
        {
            // Service info takes no app id or token, so this call is not wrapped in WithToken.
            client.GetServiceInfoAsync(asyncCatch(request, callback, stateBypass: true));
        }

        /// <summary>
        /// Creates new notification that can be scheduled either to some point in time or to some event.
        /// </summary>
        /// <param name="request">Wrapper with description of notification that will be created by the service</param>
        /// <param name="callback">Callback that will handle server response asynchronously</param>
        public void CreateNewNotificationAsync(CreateNotificationRequest request, AsyncCallback<CreateNotificationResponse> callback = null)
        {
            // Create is a write, so it is stored in the "sonar" queue instead of being sent
            // directly. The send happens later, when TryDispatchRequest routes the stored request
            // to CreateNewNotificationDirect.
            PersistRequest(request, callback);
            RetryNextPengingRequest();
        }

        // Internal API for notification creation
        private void CreateNewNotificationDirect(CreateNotificationRequest request, AsyncCallback<CreateNotificationResponse> callback)
        {
            // This is reached only through TryDispatchRequest. The token is read inside the
            // lambda, so it is whatever WithToken has in place at send time, not at queue time.
            WithToken(request, () =>
                client.CreateNewNotificationAsync(request.Entity, cm.AppId, cm.Jwt, asyncCatch(request, callback, stateBypass: true))
            );
        }

        /// <summary>
        /// Obtains single notification from the service.
        /// </summary>
        /// <param name="notificationId">Wrapper with unique identifier of immediate notification</param>
        /// <param name="callback">Callback that will handle server response asynchronously</param>
        public void RetrieveSingleNotificationAsync(RetrieveNotificationRequest request, AsyncCallback<RetrievedNotification> callback = null)
        {
            // Reads are not persisted. They go straight to the service through WithToken and are
            // lost if the app stops first.
            RetrieveSingleNotificationDirect(request, callback);
        }

        // Internal API for receiving notification
        private void RetrieveSingleNotificationDirect(RetrieveNotificationRequest request, AsyncCallback<RetrievedNotification> callback)
        {
            WithToken(request, () =>
                client.RetrieveSingleNotificationAsync(request.notitifcationId, cm.AppId, cm.Jwt, asyncCatch(null, callback, stateBypass: true))
            );
        }

        /// <summary>
        /// Obtains list of user's notifications from the service.
        /// </summary>
        /// <param name="request">Wrapper with description of paging parameters</param>
        /// <param name="callback">Callback that will handle server response asynchronously</param>
        public void RetrieveNotificationsListAsync(RetrieveNotificationsListRequest request, AsyncCallback<RetrievedNotificationsList> callback = null)
        {
            RetrieveNotificationsListDirect(request, callback);
        }

        // Internal API for notification list operation
        public void RetrieveNotificationsListDirect(RetrieveNotificationsListRequest request, AsyncCallback<RetrievedNotificationsList> callback)
        {
            WithToken(request, () =>
                client.RetrieveNotificationsListAsync(cm.AppId, request.limit, request.offset, cm.Jwt, asyncCatch(request, callback, stateBypass: true))
            );
        }

        /// <summary>
        /// Cancels notification to not be send any more.
        /// </summary>
        /// <param name="notificationId">Unique identifier of immediate notification that needs to be removed</param>
        /// <param name="callback">Callback that will handle server response asynchronously</param>
        public void CancelNotificationAsync(CancelNotificationRequest request, AsyncCallback<string> callback = null)
        {
            PersistRequest(request, callback);
            // Cancel is queued like create, so a cancel issued offline is still sent on a later
            // dispatch.
            RetryNextPengingRequest();
        }

        // Internal API for notification cancelling
        public void CancelNotificationDirect(CancelNotificationRequest request, AsyncCallback<string> callback)
        {
            WithToken(request, () =>
                client.CancelNotificationAsync(request.notitifcationId, cm.AppId, cm.Jwt, asyncCatch(request, callback, stateBypass: true))
            );
        }

        /// <summary>
        /// Try to process queued requests if any
        /// </summary>
        /// <param name="request">Requests that were loaded from persistant storage</param>
        /// <returns>True if request was processed</returns>
        public override bool TryDispatchRequest(SerializableRequest request, IAsyncCallback callback)
        {
            // Only create and cancel are queued by this client, so only they are matched here.
            // Each check handles one request type, and the first match wins. The `as` cast gives
            // null when the stored callback has a different result type.
            if (TryAsyncCall<CreateNotificationRequest, CreateNotificationResponse>(
                    CreateNewNotificationDirect,
                    request,
                    callback as AsyncCallback<CreateNotificationResponse>
                )
            )
            {
                return true;
            }

            if (TryAsyncCall<CancelNotificationRequest, string>(
                    CancelNotificationDirect,
                    request,
                    callback as AsyncCallback<string>
                )
            )
            {
                return true;
            }

            // False means the request belongs to none of this client's queued types.
            return false;
        }

        /// <summary>
        /// Mandatory queue name for client session
        /// </summary>
        /// <returns>Queue name</returns>
        public override string RequestQueueName()
        {
            // Each stateful client names its own queue: "sonar" here, "main" for the vault and
            // "vortex" for analytics.
            return "sonar";
        }
    }
}
