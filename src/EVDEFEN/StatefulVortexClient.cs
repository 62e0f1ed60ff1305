using System;

using EVDEFEN.Model;
using EVDEFEN.Net;
using SyleRex.TG.Core.Model.Requests;
using SyleRex.TG.Core.Model.Responses.Vortex;
using ServiceInfo = SyleRex.TG.Core.Model.ServiceInfo;

namespace EVDEFEN
{
    /// <summary>
    /// Vortex client provides analytics registration functions. Vortex service works with events
    /// that registered either in user context if state has any userId set or as anonymous events.
    /// </summary>
    public class StatefulVortexClient : StatefulClientBase
    {
        // Stateless client reference
        private readonly StatelessVortexClient client;

        /// <summary>
        /// Constructs new vortex access point with specified client parameters.
        /// </summary>
        /// <param name="environment">Contains URIs to various API end points</param>
        /// <param name="policy">Client's retry policy for failed requests and reauthorization process</param>
        /// <param name="stateManagerMediator">Mediator to access state of the client</param>
        internal StatefulVortexClient(IEnvironment environment, IRetryPolicy policy, IStateManagerMediator stateManagerMediator) : base(policy, stateManagerMediator)
        {
            // Unlike the other clients, the stateless vortex client also takes environment.Salt.
            client = new StatelessVortexClient(environment.Vortex, environment.Salt);
        }

        /// <summary>
        /// Provides vortex service version and other related details. This method is the only one
        /// that can be called outside of client context.
        /// </summary>
        /// <returns>Information about vortex service version</returns>
        public TGResponse<ServiceInfo> GetServiceInfo()
        {
            // There is no credential check, so this call works before login.
            return client.GetServiceInfo();
        }

        /// <summary>
        /// Submit custom event to the vortex service. Despite the fact that this method returns  event id
        /// to the client, this event is unlikely to be processed right away by the service.
        /// </summary>
        /// <param name="request">Vortex event that should have at least ens and app fields filled</param>
        /// <returns>Wrapper with unique identifier of persisted event</returns>
        public TGResponse<VortexEventId> Submit(VortexEvent request)
        {
            EnsureCredentialsAreValid();
            // cm.PrimaryId is sent with the event along with the app id and token.
            return client.Submit(request, cm.AppId, cm.Jwt, cm.PrimaryId);
        }

        /// <summary>
        /// Provides vortex service version and other related details. This method is the only one
        /// that can be called outside of client context.
        /// </summary>
        /// <param name="callback">Callback that will handle server response asynchronously</param>
        public void GetServiceInfo(ServiceInfoRequest request, AsyncCallback<ServiceInfo> callback = null)
        {
            client.GetServiceInfoAsync(asyncCatch(request, callback, stateBypass: true));
        }

        /// <summary>
        /// Submit custom event to the vortex service. Despite the fact that this method returns  event id
        /// to the client, this event is unlikely to be processed right away by the service.
        /// </summary>
        /// <param name="request">Vortex event that should have at least ens and app fields filled</param>
        /// <param name="callback">Callback that will handle server response asynchronously</param>
        public void Submit(VortexEventRequest request, AsyncCallback<VortexEventId> callback = null)
        {
            // Events are queued and not sent directly. The send happens in SubmitDirect when
            // TryDispatchRequest picks the request up.
            PersistRequest(request, callback);
            RetryNextPengingRequest();
        }

        // Internal submit event operation
        private void SubmitDirect(VortexEventRequest request, AsyncCallback<VortexEventId> callback)
        {
            WithToken(request, () =>
            {
                // The queue size is written inside the lambda, so it records the backlog at send
                // time, not at queue time. It is written again each time the lambda runs.
                request.Event.SetValue("attr44", retryPolicy.queueSize(RequestQueueName()));
                client.SubmitAsync(request.Event, cm.AppId, cm.Jwt, cm.PrimaryId, asyncCatch(request, callback, stateBypass: true));
            });
        }

        /// <summary>
        /// Try to process queued requests if any
        /// </summary>
        /// <param name="request">Requests that were loaded from persistant storage</param>
        /// <returns>True if request was processed</returns>
        public override bool TryDispatchRequest(SerializableRequest request, IAsyncCallback callback)
        {
            // Submit is the only request type queued by this client. The `as` cast gives null when
            // the stored callback has a different result type.
            if (TryAsyncCall<VortexEventRequest, VortexEventId>(
                    SubmitDirect,
                    request,
                    callback as AsyncCallback<VortexEventId>
                )
            )
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// This queue keeps analytics events apart from the vault's "main" queue and the "sonar"
        /// queue.
        /// </summary>
        public override string RequestQueueName()
        {
            return "vortex";
        }
    }
}
