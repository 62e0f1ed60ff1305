/*
 * Stateful clients that send calls through a stateless client so that each result and failure
 * updates a shared StateManager and a retry policy. StatefulClientBase holds the StateManager
 * taken from the mediator, along with the retry policy and the mediator, and gives subclasses the
 * shared helpers. asyncCatch wraps callbacks, WithToken runs a call only once credentials are
 * valid, and PersistRequest and RetryNextPengingRequest hand requests to the retry policy's named
 * queue. The policy later sends a persisted request back through TryDispatchRequest.
 * StatefulFingerprintClient offers a synchronous API that passes results through CatchState and an
 * async API that goes through asyncCatch. In both, identity creation may only start while no
 * credentials exist.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Linq;
using JetBrains.Annotations;
using Newtonsoft.Json;
using EVDEFEN;
using EVDEFEN.Model;
using EVDEFEN.Net;
using Object = UnityEngine.Object;
using SyleRex.TG.Core.Model.Requests;
using SyleRex.TG.Core.Model.Responses.Vortex;
using ServiceInfo = SyleRex.TG.Core.Model.ServiceInfo;
using TGException = SyleRex.TG.Core.Exceptions.TGException;
using HttpException = SyleRex.TG.Core.Exceptions.HttpException;
using LockedVaultVersionException = SyleRex.TG.Core.Exceptions.LockedVaultVersionException;
using System.Runtime.Serialization;

namespace EVDEFEN {

    /// <summary>
    /// Thrown by CreateIdentity when the client status is anything other than NO_CREDENTIALS,
    /// including INITIALIZING while an async creation is still in flight.
    /// </summary>
    public class ConcurrentInitException : TGException {

        public ConcurrentInitException() {
        }

        public ConcurrentInitException(String message)
            : base(message) {
        }

        protected ConcurrentInitException([NotNull] SerializationInfo info, StreamingContext context)
            : base(info, context) {
        }

        public ConcurrentInitException(String message, Exception innerException)
            : base(message, innerException) {
        }

    }

    /// <summary>
    /// Subclasses name their retry queue and decide which persisted request types they can dispatch
    /// again.
    /// </summary>
    public abstract class StatefulClientBase {

        /// <summary>
        /// Taken from the mediator, so this client and the mediator read and change the same
        /// credential state.
        /// </summary>
        protected readonly global::TGClient.StateManager cm;

        protected readonly IRetryPolicy retryPolicy;
        protected readonly IStateManagerMediator stateManagerMediator;

        /// <summary>
        /// The StateManager is read from the mediator once here; the readonly field keeps that
        /// instance for the life of the client.
        /// </summary>
        internal StatefulClientBase(IRetryPolicy retryPolicy, IStateManagerMediator stateManagerMediator) {
            cm = stateManagerMediator.StateManager;
            this.retryPolicy = retryPolicy;
            this.stateManagerMediator = stateManagerMediator;
        }

        /// <summary>
        /// Wraps a callback so that every outcome updates StateManager and the retry policy before
        /// the caller sees it.
        /// The vault, vortex and sonar clients name their calls stateBypass (they go out without the
        /// identity flow); their results are caught like any other, which keeps the vault version.
        /// </summary>
        protected AsyncCallback<T> asyncCatch<T>(SerializableRequest request, AsyncCallback<T> callback, bool doCatch = true, bool stateBypass = false) {
            return new AsyncCallback<T>(
                response => {
                    // The async CreateIdentity sets ClientBlocked before sending. It is cleared in
                    // both the success and the failure branch so that Status can leave
                    // INITIALIZING whatever the outcome.
                    if (request.GetType() == typeof(CreateIdentityRequest)) {
                        cm.ClientBlocked = false;
                    }
                        
                    // When a vault version is known, a composite get in which no entry carries
                    // data is treated as divergence. For example, content {"a": entry with empty
                    // data, "b": null} gives responsesHaveData false, so the exception is reported
                    // and the version is reset. If the response is not of the composite type,
                    // nothing is checked.
                    if (request.GetType() == typeof(CompositeGetRequest) && cm.LastKnownVaultVersionHasValue()) {
                        TGResponse<Dictionary<string, CompositeGetResponse>> compositeResponse = response as TGResponse<Dictionary<string, CompositeGetResponse>>;
                        if(compositeResponse != null) {
                            // Null or empty content gives a null list, which counts as having no
                            // data.
                            List<CompositeGetResponse> vaultRequestResponses = compositeResponse.content != null && compositeResponse.content.Count > 0 ? compositeResponse.content.Values.ToList() : null;
                            bool responsesHaveData = vaultRequestResponses != null && vaultRequestResponses.Any(r => r != null && r.data != null && r.data.Count > 0);
                            if (!responsesHaveData) {
                                ProtocolPolicy.Instance.OnException(new OutOfSyncVaultVersionException("Did not receive Vault data on CompositeGet for Vault VersionsDiverged! Resetting LastKnownVaultVersion"));
                                cm.ResetLastKnownVaultVersion();
                            }
                        } 
                    }
                    ProtocolPolicy.Instance.Log("Success for {0}:{1}", request.GetType().FullName, request.RequestId);
                    // Callers pass doCatch false to leave stored state alone. BindIdentity does
                    // this for dry runs, so a preview never overwrites the identity, keys or JWT.
                    if(doCatch) {
                        cm.CatchState(response);
                    }
                    ((IInternalResponseListener)retryPolicy).onResponse(new AsyncResponse<T>(response,  request, GetType(), RequestQueueName()));
                    if(callback != null) {
                        ProtocolPolicy.Instance.Log("Success for {0}:{1} ... invoking handler", request.GetType().FullName, request.RequestId);
                        callback.ResponseHandler(response);
                    }
                    ProtocolPolicy.Instance.Log("Success for {0}:{1} finished", request.GetType().FullName, request.RequestId);

                }, 
                fault => {
                    if(request.GetType() == typeof(CreateIdentityRequest)) {
                        cm.ClientBlocked = false;
                    }
                    ProtocolPolicy.Instance.Log("Failure for {0}:{1}", request.GetType().FullName, request.RequestId);
                    
                    // Depending on the error, HandleHttpException may clear only the JWT or reset
                    // the whole state.
                    if(fault is HttpException) {
                        cm.HandleHttpException((HttpException)fault);
                    }

                    // Clears only the stored JWT and saves the state; identity, keys and vault
                    // version are kept.
                    if (fault is LockedVaultVersionException) {
                        cm.InvalidateToken();
                    }

                    // The retry policy records the failure, tagged with this client type and its
                    // queue name, before the caller's ErrorHandler runs.
                    retryPolicy.onError(new AsyncException(fault, request, GetType(), RequestQueueName()));

                    if(callback != null) {
                        ProtocolPolicy.Instance.Log("Failure for {0}:{1} ... invoking handler", request.GetType().FullName, request.RequestId);
                        callback.ErrorHandler(fault);
                    }
                    ProtocolPolicy.Instance.Log("Failure for {0}:{1} finished", request.GetType().FullName, request.RequestId);
                }
            );
        }

        /// <summary>
        /// Calls action only when the request's runtime type is T or derives from it, and returns
        /// false otherwise so the caller can try another type. The callback is passed through
        /// unchanged, so a failed cast upstream arrives here as null and asyncCatch then skips the
        /// handler.
        /// </summary>
        protected bool TryAsyncCall<T, R>(Action<T, AsyncCallback<R>> action, SerializableRequest request, AsyncCallback<R> callback) where T : SerializableRequest {
            if(request is T) {
                action((request) as T, callback);
                return true;
            } else {
                return false;
            }
        }

        /// <summary>
        /// Synchronous gate: asks the mediator to make the credentials valid, then throws
        /// MissingCredentialsException naming the JWT field if identity or token is still missing.
        /// </summary>
        protected void EnsureCredentialsAreValid() {
            stateManagerMediator.EnsureCredentialsValid();
            if (!cm.HasAllCredentialsValid()) {
                throw new MissingCredentialsException("We have no credentials to perform sync requests", global::TGClient.CMFields.JWT_TOKEN);
            }
        }

        /// <summary>
        /// Async gate: callback runs only after the mediator reports success and the StateManager
        /// holds an identity and a valid token. Every other path reports to the retry policy and
        /// never calls callback, so the caller's handler is not invoked. Those paths are refresh
        /// failure, credentials still incomplete, or an exception from the mediator call.
        /// </summary>
        protected void WithToken(SerializableRequest request, Action callback) {
            try {
                stateManagerMediator.EnsureCredentialsValidAsync(request,
                    () => {
                        if(cm.HasAllCredentialsValid()) {
                            ProtocolPolicy.Instance.Log("With token: {0}:{1}", request.GetType().FullName, request.RequestId);
                            callback();
                        } else {
                            retryPolicy.onError(new AsyncException(new MissingCredentialsException("We have no credentials", global::TGClient.CMFields.JWT_TOKEN), request, GetType(), RequestQueueName()));
                        }
                    },
                    () => {
                        retryPolicy.onError(new AsyncException(new MissingCredentialsException("Token update failed", global::TGClient.CMFields.JWT_TOKEN), request, GetType(), RequestQueueName()));
                    }
                );
            } catch(Exception e) {
                // Also catches exceptions from callback itself if the mediator runs it before
                // returning.
                retryPolicy.onError(new AsyncException(e, request, GetType(), RequestQueueName()));
            }
        }
        
        protected void RetryNextPengingRequest() {
            retryPolicy.RetryNextPendingRequest(RequestQueueName());
        }

        /// <summary>
        /// Queues the request and its callback under this client's queue name instead of sending it
        /// now.
        /// </summary>
        protected void PersistRequest<T>(SerializableRequest request, AsyncCallback<T> callback) {
            retryPolicy.PersistRequest(RequestQueueName(), request, callback);
        }

        protected void DestroyState() {
            stateManagerMediator.DestroyState();
        }
        /// <summary>
        /// Queue name that persisted requests and retry calls from this client are filed under.
        /// </summary>
        public abstract string RequestQueueName();
        /// <summary>
        /// Called to replay a persisted request. Returns true only if this client recognised the
        /// request type and sent it.
        /// </summary>
        public abstract bool TryDispatchRequest(SerializableRequest request, IAsyncCallback callback);
    }

    /// <summary>
    /// Fingerprint operations: creating identities, logging in, mapping secondary ids, binding
    /// identities and reading or writing context.
    /// </summary>
    public class StatefulFingerprintClient : StatefulClientBase {

        readonly StatelessFingerprintClient client;

        internal StatefulFingerprintClient(IEnvironment environment, IRetryPolicy policy, IStateManagerMediator stateManagerMediator) : base(policy, stateManagerMediator) {
            // The stateless client is built from the environment's Fingerprint and Salt values.
            client = new StatelessFingerprintClient(environment.Fingerprint, environment.Salt);
        }

        #region sync api

        /// <summary>
        /// In the synchronous calls a failure throws, so CatchState runs only on a successful
        /// response.
        /// </summary>
        public TGResponse<ServiceInfo> GetServiceInfo() {
            return cm.CatchState(client.GetServiceInfo());
        }
        
        public TGResponse<Dictionary<string, AllPrimaryIds>> MapSecondaryIds(List<string> secondaryIds) {
            return cm.CatchState(client.MapSecondaryIds(secondaryIds, cm.AppId));
        }

        public TGResponse<FullIdentity> CreateIdentity(SecondaryIdentifier sid) {
            // The lock keeps identity creations through this instance in sequence. This call does
            // not set ClientBlocked, so the lock is what stops a second creation. For example, a
            // second caller waits and then sees a status other than NO_CREDENTIALS, which makes it
            // throw ConcurrentInitException.
            lock (this) {
                var status = stateManagerMediator.StateManager.Status;
                if (status == global::TGClient.CredentialsStatus.NO_CREDENTIALS) {
                    return cm.CatchState(client.CreateIdentity(cm.AppId, sid));
                } else {
                    throw new ConcurrentInitException(string.Format("Tried to create new identity while client status was {0}", status));
                }
            }
        }
        
        public TGResponse<Identity> LoginByPrimaryId() {
            return cm.CatchState(client.LoginByPrimaryId(cm.PrimaryId, cm.AppId, cm.Key));
        }

        public TGResponse<Identity> LoginBySecondaryId(string secondaryId) {
            return cm.CatchState(client.LoginBySecondaryId(secondaryId, cm.AppId, cm.Key));
        }

        public TGResponse<Identity> LoginBySecondaryIdWithUpdate(string secondaryId, SecondaryIdData data) {
            return cm.CatchState(client.LoginBySecondaryIdWithUpdate(secondaryId, data, cm.AppId, cm.Key));
        }

        #region authenticated identity operations
        /// <summary>
        /// Authenticated calls check credentials first. On an HttpException they let the
        /// StateManager drop the token or state, then rethrow to the caller.
        /// </summary>
        public TGResponse<FullIdentity> RetrieveIdentity() {
            EnsureCredentialsAreValid();
            try {
                return cm.CatchState(client.RetrieveIdentity(cm.PrimaryId, cm.AppId, cm.Jwt));
            } catch(HttpException he) {
                cm.HandleHttpException(he);
                throw he;
            }
        }

        public TGResponse<FullIdentity> BindIdentity(SecondaryIdentifier secondaryIdentifier, bool dryRun) {
            EnsureCredentialsAreValid();
            try {
                // A dry-run result skips CatchState, so stored identity, keys, JWT and vault
                // version stay as they were.
                if (dryRun) {
                    return client.BindIdentity(cm.PrimaryId, secondaryIdentifier, dryRun, cm.AppId, cm.Jwt);
                } else {
                    return cm.CatchState(client.BindIdentity(cm.PrimaryId, secondaryIdentifier, dryRun, cm.AppId, cm.Jwt));
                }
            } catch(HttpException he) {
                cm.HandleHttpException(he);
                throw he;
            }
        }
        #endregion

        #region authenticated context
        public TGResponse<ContextData> GetContext(string contextId) {
            EnsureCredentialsAreValid();
            try {
                return cm.CatchState(client.GetContext(cm.PrimaryId, contextId, cm.Jwt));
            } catch(HttpException he) {
                cm.HandleHttpException(he);
                throw he;
            }
        }

        public TGResponse<Identity> SetContext(string contextId, Dictionary<string, object> context) {
            EnsureCredentialsAreValid();
            try {
                return cm.CatchState(client.SetContext(cm.PrimaryId, contextId, context, cm.AppId, cm.Jwt));
            } catch(HttpException he) {
                cm.HandleHttpException(he);
                throw he;
            }
        }
        #endregion

        #endregion

        #region async API

        /// <summary>
        /// Async calls hand their results through asyncCatch, which updates state and the retry
        /// policy and then calls the optional callback.
        /// </summary>
        public void GetServiceInfo(ServiceInfoRequest request, AsyncCallback<ServiceInfo> callback = null) {
            client.GetServiceInfoAsync(asyncCatch(request, callback));
        }

        public void MapSecondaryIdsAsync(MappingRequest request, AsyncCallback<Dictionary<string, AllPrimaryIds>> callback = null) {
            client.MapSecondaryIdsAsync(request.SecondaryIds, cm.AppId, asyncCatch(request, callback));
        }

        public void CreateIdentity(CreateIdentityRequest request, AsyncCallback<FullIdentity> callback = null) {
            lock (this) {
                var status = stateManagerMediator.StateManager.Status;
                if(status == global::TGClient.CredentialsStatus.NO_CREDENTIALS) {
                    // Set before sending so Status reports INITIALIZING until asyncCatch clears
                    // the flag. A second CreateIdentity in that window throws
                    // ConcurrentInitException.
                    stateManagerMediator.StateManager.ClientBlocked = true;
                    client.CreateIdentityAsync(cm.AppId, request.SecondaryIdentifier, asyncCatch(request, callback));
                } else {
                    throw new ConcurrentInitException(string.Format("Tried to create new identity while client status was {0}", status));
                }
            }
        }

        /// <summary>
        /// Unauthenticated calls skip WithToken. The PrimaryId, AppId and Key getters throw
        /// MissingCredentialsException synchronously if a value is unset, before any callback.
        /// </summary>
        public void LoginByPrimaryId(PrimaryIdLoginRequest request, AsyncCallback<Identity> callback = null) {
            client.LoginByPrimaryIdAsync(cm.PrimaryId, cm.AppId, cm.Key, asyncCatch(request, callback));
        }

        public void LoginBySecondaryId(SecondaryIdLoginRequest request, AsyncCallback<Identity> callback = null) {
            // Without Data the plain login is used; with Data the login that also sends the
            // secondary id data.
            if (request.Data == null) {
                client.LoginBySecondaryIdAsync(request.SecondaryId, cm.AppId, cm.Key, asyncCatch(request, callback));
            } else {
                client.LoginBySecondaryIdWithUpdateAsync(request.SecondaryId, request.Data, cm.AppId, cm.Key, asyncCatch(request, callback));
            }
        }
        
        #region authenticated identity operations
        public void RetrieveIdentity(RetrieveIdentityRequest request, AsyncCallback<FullIdentity> callback = null) {
            RetrieveIdentityDirect(request, callback);
        }

        private void RetrieveIdentityDirect(RetrieveIdentityRequest request, AsyncCallback<FullIdentity> callback) {
            // cm.Jwt is read inside the WithToken callback, after the credential check, so the
            // token present at that moment is sent.
            WithToken(request, () => {
                client.RetrieveIdentityAsync(cm.PrimaryId, cm.AppId, cm.Jwt, asyncCatch(request, callback));
            });
        }

        public void BindIdentity(BindIdentityRequest request, AsyncCallback<FullIdentity> callback = null) {
            BindIdentityDirect(request, callback);
        }

        private void BindIdentityDirect(BindIdentityRequest request, AsyncCallback<FullIdentity> callback) {
            WithToken(request, () => {
                // doCatch follows !DryRun, which keeps a dry-run bind from changing stored state.
                client.BindIdentityAsync(cm.PrimaryId, request.SecondaryIdentifier, request.DryRun, cm.AppId, cm.Jwt, asyncCatch(request, callback, !request.DryRun));
            });
        }
        #endregion

        #region authenticated context
        public void GetContext(GetContextRequest request, AsyncCallback<ContextData> callback = null) {
            GetContextDirect(request, callback);
        }

        private void GetContextDirect(GetContextRequest request, AsyncCallback<ContextData> callback) {
            WithToken(request, () => {
                client.GetContextAsync(cm.PrimaryId, request.ContextId, cm.Jwt, asyncCatch(request, callback));
            });
        }

        /// <summary>
        /// The request is not sent here. It is stored in the queue and the policy is asked to retry
        /// the next pending request. The only route to SetContextDirect in this class is
        /// TryDispatchRequest, which the retry policy calls.
        /// </summary>
        public void SetContext(SetContextRequest request, AsyncCallback<Identity> callback = null) {
            
            PersistRequest(request, callback);
            RetryNextPengingRequest();
            
        }

        private void SetContextDirect(SetContextRequest request, AsyncCallback<Identity> callback)
        {
            WithToken(request, () =>
            {
                client.SetContextAsync(cm.PrimaryId, request.ContextId, request.Context, cm.AppId,
                    cm.Jwt, asyncCatch(request, callback));
            });
        }
        #endregion

        #endregion

        public override bool TryDispatchRequest(SerializableRequest request, IAsyncCallback callback) {
            // SetContextRequest is the only type this client dispatches; any other request gives
            // false.
            if (TryAsyncCall<SetContextRequest, Identity>(SetContextDirect, request, callback as AsyncCallback<Identity>)) {
                return true;
            }

            return false;
        }

        /// <summary>
        /// All requests persisted by this client share the "main" queue.
        /// </summary>
        public override string RequestQueueName() {
            return "main";
        }
    }
}
