using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

using Newtonsoft.Json.Linq;

using EVDEFEN.Model;
using EVDEFEN.Net;
using SyleRex.TG.Core.Model.Requests;
using SyleRex.TG.Core.Model.Responses.Vortex;
using SyleRex.TG.Tools;
using ServiceInfo = SyleRex.TG.Core.Model.ServiceInfo;
using CompositeUpdate = SyleRex.TG.Core.Model.Responses.Vault.CompositeUpdate;
using Merge = SyleRex.TG.Core.Model.Responses.Vault.Merge;
using Meta = SyleRex.TG.Core.Model.Responses.Vault.Meta;
using Payment = SyleRex.TG.Core.Model.Responses.Vault.PaymentModel;
using ExchangeData = SyleRex.TG.Core.Model.Responses.Vault.ExchangeData;
using ExchangeKey = SyleRex.TG.Core.Model.Responses.Vault.ExchangeKey;
using LockedVaultVersionException = SyleRex.TG.Core.Exceptions.LockedVaultVersionException;

namespace EVDEFEN
{
    /// <summary>
    /// Vault client provides all means to work with data in the vault such as
    /// persistence layer operations, capture of payments or modification of vault meta properties
    /// (blobs and other large arrays of data).
    /// All operation require identifier of the player.
    /// </summary>
    public class StatefulVaultClient : StatefulClientBase
    {
        // Stateless client reference
        private readonly StatelessVaultClient client;

        // Backing field of VaultBlocked
        private bool vaultBlocked;

        // If vault operation is "in progress", i.e. there is no response,
        // read operations may return stale data. This variable prevents this type of behavior.
        private bool VaultBlocked
        {
            // For instance members, MethodImplOptions.Synchronized locks on `this`. That is the
            // same monitor as the lock(this) blocks in CompositeUpdateDirect and MergeDirect.
            // Monitors are reentrant, so reading or setting VaultBlocked inside those blocks does
            // not deadlock.
            [MethodImpl(MethodImplOptions.Synchronized)]
            get
            {
                return vaultBlocked;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                vaultBlocked = value;
            }
        }

        /// <summary>
        /// Constructs new vault access point with specified client parameters.
        /// </summary>
        /// <param name="environment">Contains URIs to various API end points</param>
        /// <param name="policy">Client's retry policy for failed requests and reauthorization process</param>
        /// <param name="stateManagerMediator">Mediator to access state of the client</param>
        internal StatefulVaultClient(IEnvironment environment, IRetryPolicy policy, IStateManagerMediator stateManagerMediator) : base(policy, stateManagerMediator)
        {
            client = new StatelessVaultClient(environment.Vault);
            // The client starts unblocked, so the first queued update or merge is always sent.
            VaultBlocked = false;
        }

        /// <summary>
        /// Provides information about vault service version and other related details. This method is the only one
        /// that can be called outside of client context, its availability does not depend on whether
        /// user is logged or not.
        /// </summary>
        /// <returns>Information about vault service version</returns>
        public TGResponse<ServiceInfo> GetServiceInfo()
        {
            // There is no credential check, so this call works before login.
            return client.GetServiceInfo();
        }

        /// <summary>
        /// Operation that returns all persistent and transient data stored by the user for
        /// a specific primary identifier.
        /// </summary>
        /// <param name="identifier">Set of human-readable primary identifiers</param>
        /// <returns>All data for the given player</returns>
        public TGResponse<Dictionary<string, Dictionary<string, JToken>>> PublicGet(AllPrimaryIds identifier)
        {
            EnsureCredentialsAreValid();
            return cm.CatchState(client.PublicGet(identifier, cm.Jwt));
        }

        /// <summary>
        /// Operation that returns all data of desired types for a specific primary identifier within a single transaction.
        /// Please note that unlike PublicGet, each data type must have separate wrapper
        /// unless it is BLOB.
        /// </summary>
        /// <param name="types">List of data types that have to be pulled</param>
        /// <returns>All data within a given set of types for the given player</returns>
        public TGResponse<Dictionary<string, CompositeGetResponse>> CompositeGet(List<string> types)
        {
            EnsureCredentialsAreValid();

            try
            {
                return cm.CatchState(client.CompositeGet(types, cm.Jwt));
            }
            catch (LockedVaultVersionException e)
            {
                cm.InvalidateToken();
                throw e;
            }
        }

        /// <summary>
        /// Operation that returns all data stored by the client with undecorated type names. This method is specifically
        /// created to provide proper REST behavior when client read and updates persistent data only.
        /// Please note that large arrays and collections must be obtained by client on dedicated resource
        /// as response will not contain any of those - only empty stubs.
        /// </summary>
        /// <returns>Undecorated data persisted by the user with EVDEFEN Vault</returns>
        public TGResponse<Dictionary<string, Dictionary<string, JToken>>> PlainGet()
        {
            EnsureCredentialsAreValid();
            return client.PlainGet(cm.Jwt);
        }

        /// <summary>
        /// Operation that returns single payment instance
        /// </summary>
        /// <param name="paymentId">Payment transaction identifier</param>
        /// <returns>Payment stored in the vault</returns>
        public TGResponse<Dictionary<string, Payment>> GetSinglePayment(string paymentId)
        {
            EnsureCredentialsAreValid();
            return client.GetSinglePayment(paymentId, cm.Jwt);
        }

        /// <summary>
        /// Operation that verifies existing purchase and stores it in vault.
        /// As this operation don't require any online data it will not block until vault
        /// response is received.
        /// </summary>
        /// <param name="payment">Payment object that needs to be verified</param>
        /// <param name="paymentId">Payment transaction identifier</param>
        /// <returns>Stored and verified payment in vault response</returns>
        public TGResponse<Dictionary<string, Payment>> VerifySinglePayment(Payment payment, string paymentId)
        {
            //  Bypass authorization process since server will verify this request as-is without
            //  any JWT parameters
            return client.VerifySinglePayment(payment, cm.AppId, paymentId);
        }

        /// <summary>
        /// Operation that returns only persisted purchases for the user
        /// </summary>
        /// <returns>Persistent payments stored in vault</returns>
        public TGResponse<Dictionary<string, Dictionary<string, Payment>>> GetPayments()
        {
            EnsureCredentialsAreValid();
            return client.GetPayments(cm.Jwt);
        }

        /// <summary>
        /// Operation that returns single meta element
        /// </summary>
        /// <param name="id">Element unique identifier</param>
        /// <returns>Meta element with given identifier</returns>
        public TGResponse<Dictionary<string, Meta>> GetSingleMeta(string id)
        {
            EnsureCredentialsAreValid();
            return client.GetSingleMeta(id, cm.Jwt);
        }

        /// <summary>
        /// Operation that returns filtered meta elements depending on provided filter
        /// </summary>
        /// <param name="filter">Meta properties filter</param>
        /// <returns>List of meta elements that satisfy filter</returns>
        public TGResponse<Dictionary<string, Dictionary<string, Meta>>> GetMeta(MetaFilter filter)
        {
            EnsureCredentialsAreValid();
            return client.GetMeta(filter, cm.Jwt);
        }

        /// <summary>
        /// Operation that sends changed data types within a single transaction.
        /// Please note that unlike fields within PublicUpdate, each data type must have separate wrapper.
        /// Be aware that this operation requires payment tracking object beside type wrapper to be supplied,
        /// rid of payment must be added to the outgoing object keys if this type contains any deltas for payments.
        /// </summary>
        /// <param name="update">Set of well-known updatible data types</param>
        /// <returns>Composite operation result that may contain each operation result code</returns>
        public TGResponse<VaultOperationResult> CompositeUpdate(CompositeUpdate update)
        {
            EnsureCredentialsAreValid();
            // This stamps expectedVersion from the last known vault version just before sending.
            // If no version is known, GuidUtils.ZERO_UUID is sent instead.
            SetVaultVersion(update);
            return cm.CatchState(client.CompositeUpdate(update, cm.Jwt));
        }

        /// <summary>
        /// Operation that merges data of merge.merged client into composite.primaryId client
        /// </summary>
        /// <param name="update">Composite update request that describes merge of player state</param>
        /// <returns>Composite merge operation result that may contain each operation result code</returns>
        public TGResponse<VaultOperationResult> Merge(Merge update)
        {
            EnsureCredentialsAreValid();
            // The version goes on the embedded composite, not on the Merge wrapper itself.
            SetVaultVersion(update.composite);
            return cm.CatchState(client.Merge(update, cm.Jwt));
        }

        /// <summary>
        /// Operation that gets exchange blobs.
        /// </summary>
        /// <param name="targetUser">Identifier of player to send data for</param>
        /// <param name="context">Exchange context</param>
        /// <param name="app">App identifier, can be omitted. If omitted, state's current application will be used</param>
        /// <returns>Retrieved exchange data</returns>
        public TGResponse<List<ExchangeData>> GetExchange(string targetUser, string context, string app)
        {
            EnsureCredentialsAreValid();
            return cm.CatchState(client.GetExchange(targetUser, context, app, cm.Jwt));
        }

        /// <summary>
        /// Operation that gets exchange blobs.
        /// </summary>
        /// <param name="targetUser">Identifier of player to send data for</param>
        /// <param name="context">Exchange context</param>
        /// <returns>Retrieved exchange data</returns>
        public TGResponse<List<ExchangeData>> GetExchange(string targetUser, string context)
        {
            // This overload fills in the state's current app id.
            return GetExchange(targetUser, context, cm.AppId);
        }

        /// <summary>
        /// Operation that deletes exchange blobs.
        /// </summary>
        /// <param name="keys">List of objects that describe keys to be deleted</param>
        /// <returns>JSON Object containing either erros or empty body</returns>
        public TGResponse<JObject> DeleteExchange(List<ExchangeKey> keys)
        {
            EnsureCredentialsAreValid();
            return cm.CatchState(client.DeleteExchange(keys, cm.Jwt));
        }

        /// <summary>
        /// Operation that stores exchange blob.
        /// </summary>
        /// <param name="targetUser">Identifier of player to send data for</param>
        /// <param name="context">Exchange context</param>
        /// <param name="key">Key Identifier, 2-64 symbols, case insesitive</param>
        /// <param name="data">Custom body of the package, may contain any data</param>
        /// <param name="app">App identifier, can be omitted. If omitted, state's current application will be used</param>
        /// <returns>JSON Object containing either erros or empty body</returns>
        public TGResponse<JObject> PutExchange(string targetUser, string context, string key, JObject data, string app)
        {
            EnsureCredentialsAreValid();
            // The stateless call takes the app before the data, the reverse of this method's
            // parameter order.
            return cm.CatchState(client.PutExchange(targetUser, context, key, app, data, cm.Jwt));
        }

        /// <summary>
        /// Operation that stores exchange blob.
        /// </summary>
        /// <param name="targetUser">Identifier of player to send data for</param>
        /// <param name="context">Exchange context</param>
        /// <param name="key">Key Identifier, 2-64 symbols, case insesitive</param>
        /// <param name="data">Custom body of the package, may contain any data</param>
        /// <returns>JSON Object containing either erros or empty body</returns>
        public TGResponse<JObject> PutExchange(string targetUser, string context, string key, JObject data)
        {
            EnsureCredentialsAreValid();
            // This is the same as the overload above, with cm.AppId as the app.
            return cm.CatchState(client.PutExchange(targetUser, context, key, cm.AppId, data, cm.Jwt));
        }

        /// <summary>
        /// Provides vault service version and other related details. This method is the only one
        /// that can be called outside of client's context and not user depnedent.
        /// </summary>
        /// <param name="callback">Callback to handle incoming response</param>
        public void GetServiceInfo(ServiceInfoRequest request, AsyncCallback<ServiceInfo> callback = null)
        {
            client.GetServiceInfoAsync(asyncCatch(request, callback, stateBypass: true));
        }

        /// <summary>
        /// Operation that returns only persisted purchases for the user
        /// </summary>
        /// <param name="callback">Callback to handle incoming response</param>
        public void GetPayments(GetPaymentsRequest request, AsyncCallback<Dictionary<string, Dictionary<string, Payment>>> callback = null)
        {
            // Reads are not persisted. They go straight to the service through WithToken.
            GetPaymentsDirect(request, callback);
        }

        // Internal payment receive
        private void GetPaymentsDirect(GetPaymentsRequest request, AsyncCallback<Dictionary<string, Dictionary<string, Payment>>> callback)
        {
            WithToken(request, () =>
                client.GetPaymentsAsync(cm.Jwt, asyncCatch(request, callback, stateBypass: true))
            );
        }

        /// <summary>
        /// Operation that returns all data of desired types for a specific primary identifier within a single transaction.
        /// Please note that unlike PublicGet, each data type must have separate wrapper
        /// unless it is BLOB.
        /// </summary>
        /// <param name="typesRequest">Wrapper with list of data types that have to be pulled</param>
        /// <param name="callback">Callback to handle incoming response</param>
        public void CompositeGet(CompositeGetRequest request, AsyncCallback<Dictionary<string, CompositeGetResponse>> callback = null)
        {
            CompositeGetDirect(request, callback);
        }
        // Internal composite get op
        private void CompositeGetDirect(CompositeGetRequest request, AsyncCallback<Dictionary<string, CompositeGetResponse>> callback)
        {
            WithToken(request, () => 
                client.CompositeGetAsync(request.Types, cm.Jwt, asyncCatch(request, callback, stateBypass: true))
            );
        }

        /// <summary>
        /// Operation that returns all data stored by the client with undecorated type names. This method is specifically
        /// created to provide proper REST behavior when client read and updates persistent data only.
        /// Please note that large arrays and collections must be obtained by client on dedicated resource
        /// as response will not contain any of those - only empty stubs.
        /// </summary>
        /// <param name="callback">Callback to handle incoming response</param>
        public void PlainGet(PlainGetRequest request, AsyncCallback<Dictionary<string, Dictionary<string, JToken>>> callback = null)
        {
            PlainGetDirect(request, callback);
        }

        // Internal PlainGet, the actual implementation of operation
        private void PlainGetDirect(PlainGetRequest request, AsyncCallback<Dictionary<string, Dictionary<string, JToken>>> callback)
        {
            WithToken(request, () =>
                client.PlainGetAsync(cm.Jwt, asyncCatch(request, callback, stateBypass: true))
            );
        }

        /// <summary>
        /// Operation that returns all persistent and transient data stored by the user for
        /// a specific primary identifier.
        /// </summary>
        /// <param name="identifier">Wrapper with set of human-readable primary identifiers</param>
        /// <param name="callback">Callback to handle incoming response</param>
        public void PublicGet(PublicGetRequest request, AsyncCallback<Dictionary<string, Dictionary<string, JToken>>> callback = null)
        {
            PublicGetDirect(request, callback);
        }

        // Internal PublicGet, the actual implementation of operation
        private void PublicGetDirect(PublicGetRequest request, AsyncCallback<Dictionary<string, Dictionary<string, JToken>>> callback)
        {
            WithToken(request, () =>
                client.PublicGetAsync(request.Identifier, cm.Jwt, asyncCatch(request, callback, stateBypass: true))
            );
        }

        /// <summary>
        /// Operation that returns single payment instance
        /// </summary>
        /// <param name="paymentId">Wrapper with payment transaction identifier</param>
        /// <param name="callback">Callback to handle incoming response</param>
        public void GetSinglePayment(GetSinglePaymentRequest request, AsyncCallback<Dictionary<string, Payment>> callback = null)
        {
            GetSinglePaymentDirect(request, callback);
        }

        // Internal GetSinglePayment with JWT token
        private void GetSinglePaymentDirect(GetSinglePaymentRequest request, AsyncCallback<Dictionary<string, Payment>> callback)
        {
            WithToken(request, () =>
                client.GetSinglePaymentAsync(request.PaymentId, cm.Jwt, asyncCatch(request, callback, stateBypass: true))
            );
        }

        /// <summary>
        /// Operation that verifies existing purchase and stores it in vault.
        /// As this operation don't require any online data it will not block until vault
        /// response is received.
        /// </summary>
        /// <param name="request">Wrapper with payment object that needs to be verified and payment transaction identifier</param>
        /// <param name="callback">Callback to handle incoming response</param>
        public void VerifySinglePayment(VerifySinglePaymentRequest request, AsyncCallback<Dictionary<string, Payment>> callback = null)
        {
            // There is no WithToken and no JWT here, matching the blocking overload. Only the app
            // id and payment data are sent.
            client.VerifySinglePaymentAsync(request.Payment, cm.AppId, request.PaymentId, asyncCatch(request, callback, stateBypass: true));
        }

        /// <summary>
        /// Operation that returns single meta element
        /// </summary>
        /// <param name="id">Wrapper with element unique identifier</param>
        /// <param name="callback">Callback to handle incoming response</param>
        public void GetSingleMeta(GetSingleMetaRequest request, AsyncCallback<Dictionary<string, Meta>> callback = null)
        {
            GetSingleMetaDirect(request, callback);
        }

        // Internal operation to get single meta element
        private void GetSingleMetaDirect(GetSingleMetaRequest request, AsyncCallback<Dictionary<string, Meta>> callback)
        {
            WithToken(request, () => 
                client.GetSingleMetaAsync(request.Id, cm.Jwt, asyncCatch(request, callback, stateBypass: true))
            );
        }

        /// <summary>
        /// Operation that returns filtered meta elements depending on provided filter
        /// </summary>
        /// <param name="filter">Wrapper with meta properties filter</param>
        /// <param name="callback">Callback to handle incoming response</param>
        public void GetMeta(GetMetaRequest request, AsyncCallback<Dictionary<string, Dictionary<string, Meta>>> callback = null)
        {
            GetMetaDirect(request, callback);
        }

        // Internal operation to get meta list
        private void GetMetaDirect(GetMetaRequest request, AsyncCallback<Dictionary<string, Dictionary<string, Meta>>> callback)
        {
            WithToken(request, () =>
                client.GetMetaAsync(request.filter, cm.Jwt, asyncCatch(request, callback, stateBypass: true))
            );
        }

        /// <summary>
        /// Operation that sends changed data types within a transaction.
        /// </summary>
        /// <param name="request">Wrapper with CompositeUpdate response without typed fields containing only update tracking data such as uuid, ETag, etc</param>
        /// <param name="callback">Callback to handle incoming response</param>
        public void CompositeUpdate(CompositeUpdateRequest request, AsyncCallback<VaultOperationResult> callback = null)
        {
            // Updates go through the "main" queue. Nothing is sent until TryDispatchRequest routes
            // the stored request to CompositeUpdateDirect.
            PersistRequest(request, callback);
            RetryNextPengingRequest();
        }

        /// <summary>
        /// At most one update or merge is in flight at a time, because both share the VaultBlocked
        /// flag. The flag stays set until CreateUnlockingHandler clears it on a response or an
        /// error.
        /// </summary>
        private void CompositeUpdateDirect(CompositeUpdateRequest request, AsyncCallback<VaultOperationResult> callback)
        {
            // Updates require token authorization
            WithToken(request, () =>
            {
                // Skip operation if there is active storage operation
                lock (this)
                {
                    // The test and the set happen under one lock, so two dispatches cannot both
                    // see the vault as unblocked. When the vault is already blocked, nothing is
                    // sent and neither handler of the callback runs here.
                    if (!VaultBlocked)
                    {
                        VaultBlocked = true;
                        // Keep in mind that persistent request can store outdated UUID of vault
                        SetVaultVersion(request.Update);
                        // Both handlers are wrapped so VaultBlocked is cleared on success and on
                        // error. Without the wrapper, the flag would stay set and every later
                        // update or merge would be skipped.
                        client.CompositeUpdateAsync(request.Update, cm.Jwt, asyncCatch(request, CreateUnlockingHandler(callback), stateBypass: true));
                    }
                }
            });
        }

        /// <summary>
        /// Operation that gets exchange blobs. It does not affect user data.
        /// </summary>
        /// <param name="request">Wrapper with targeted user's primary identifier, context and desired application id</param>
        /// <param name="callback">Callback to handle incoming response</param>
        public void GetExchange(ExchangeGetRequest request, AsyncCallback<List<ExchangeData>> callback = null)
        {
            GetExchangeDirect(request, callback);
        }

        // Internal operation to exchange get
        private void GetExchangeDirect(ExchangeGetRequest request, AsyncCallback<List<ExchangeData>> callback)
        {
            WithToken(request, () =>
                client.GetExchangeAsync(request.TargetUser, request.Context, request.AppId, cm.Jwt, asyncCatch(request, callback, stateBypass: true))
            );
        }

        /// <summary>
        /// Operation that deletes exchange blobs.
        /// </summary>
        /// <param name="request">Wrapper with List of objects that describe keys to be deleted</param>
        /// <param name="callback">Callback to handle incoming response</param>
        public void DeleteExchange(ExchangeDeleteRequest request, AsyncCallback<JObject> callback = null)
        {
            PersistRequest(request, callback);
            RetryNextPengingRequest();
        }

        // Internal operation to exchange delete
        private void DeleteExchangeDirect(ExchangeDeleteRequest request, AsyncCallback<JObject> callback)
        {
            WithToken(request, () =>
                client.DeleteExchangeAsync(request.Keys, cm.Jwt, asyncCatch(request, callback, stateBypass: true))
            );
        }

        /// <summary>
        /// Operation that stores exchange blob.
        /// </summary>
        /// <param name="request">Wrapper with targeted user's primary identifier, context, key, provided data and desired applcation id</param>
        /// <param name="callback">Callback to handle incoming response</param>
        public void PutExchange(ExchangePutRequest request, AsyncCallback<JObject> callback = null)
        {
            PersistRequest(request, callback);
            RetryNextPengingRequest();
        }

        private void PutExchangeDirect(ExchangePutRequest request, AsyncCallback<JObject> callback)
        {
            WithToken(request, () =>
                client.PutExchangeAsync(request.TargetUser, request.Context,
                                        request.Identifier, request.AppId, request.Data, cm.Jwt, asyncCatch(request, callback, stateBypass: true))
            );
        }

        // Special handler only to notify user about locked vault after request has finished
        private AsyncCallback<VaultOperationResult> CreateUnlockingHandler(AsyncCallback<VaultOperationResult> callback)
        {
            // A null callback, or a callback with either handler null, only clears the flag.
            return new AsyncCallback<VaultOperationResult>(
                // Set normal response handler
                (response) => {
                    // The flag is cleared before the caller's handler runs. An update or merge
                    // started from inside the handler is then not skipped as still blocked.
                    VaultBlocked = false;
                    if (callback?.ResponseHandler != null)
                    {
                        callback.ResponseHandler(response);
                    }
                },
                // Set error handler
                (fault) => {
                    VaultBlocked = false;
                    if (callback?.ErrorHandler != null)
                    {
                        callback.ErrorHandler(fault);
                    }
                }
            );
        }

        /// <summary>
        /// Operation that merges data of merge.merged client into composite.primaryId client
        /// </summary>
        /// <param name="request">Wrapper with update request that describes merge of player state</param>
        /// <param name="callback">Callback to handle incoming response</param>
        public void Merge(MergeRequest request, AsyncCallback<VaultOperationResult> callback = null)
        {
            PersistRequest(request, callback);
            RetryNextPengingRequest();
        }

        /// <summary>
        /// This shares VaultBlocked with CompositeUpdateDirect, so a merge is never sent while an
        /// update is in flight, or the other way round.
        /// </summary>
        private void MergeDirect(MergeRequest request, AsyncCallback<VaultOperationResult> callback)
        {
            // Updating requires token authorization
            WithToken(request, () =>
            {
                // Skip operation if there is active storage operation
                lock (this)
                {
                    if (!VaultBlocked)
                    {
                        VaultBlocked = true;

                        // The stored merge is stamped again at send time, for the same reason as
                        // updates: the version saved with a queued request can be out of date.
                        SetVaultVersion(request.Merge.composite);
                        client.MergeAsync(request.Merge, cm.Jwt, asyncCatch(request, CreateUnlockingHandler(callback), stateBypass: true));
                    }
                }
            });
        }

        /// <summary>
        /// Try to process queued requests if any
        /// </summary>
        /// <param name="request">Requests that were loaded from persistant storage</param>
        /// <returns>True if request was processed</returns>
        public override bool TryDispatchRequest(SerializableRequest request, IAsyncCallback callback)
        {
            // Update and merge have the same callback result type, so only the request type
            // decides which method runs. The `as` cast gives null when the stored callback has a
            // different result type.
            if (TryAsyncCall<CompositeUpdateRequest, VaultOperationResult>(
                    CompositeUpdateDirect,
                    request,
                    callback as AsyncCallback<VaultOperationResult>
                )
            )
            {
                return true;
            }

            if (TryAsyncCall<MergeRequest, VaultOperationResult>(
                    MergeDirect,
                    request,
                    callback as AsyncCallback<VaultOperationResult>
                )
            )
            {
                return true;
            }

            // Exchange writes are routed with JObject callbacks.
            if (TryAsyncCall<ExchangePutRequest, JObject>(
                    PutExchangeDirect,
                    request,
                    callback as AsyncCallback<JObject>
                )
            )
            {
                return true;
            }

            if (TryAsyncCall<ExchangeDeleteRequest, JObject>(
                    DeleteExchangeDirect,
                    request,
                    callback as AsyncCallback<JObject>
                )
            )
            {
                return true;
            }

            // False means the request is not one of the four write types this client dispatches.
            return false;
        }

        // Verifies whether there is last known vault version and adds it to the CompositeUpdate request
        private void SetVaultVersion(CompositeUpdate request)
        {
            // This is read on every call and overwrites any expectedVersion already on the
            // request. A request queued before a newer version was seen is sent with the newer
            // version.
            string lastKnownUUID = stateManagerMediator.StateManager.LastKnownVaultVersion;
            if (lastKnownUUID == null)
            {
                // If no version has been seen yet, for example before the first read, the zero
                // UUID is sent as the expected version.
                lastKnownUUID = GuidUtils.ZERO_UUID;
            }
            request.expectedVersion = lastKnownUUID;
        }

        /// <summary>
        /// Mandatory queue name for client session
        /// </summary>
        /// <returns>Queue name</returns>
        public override string RequestQueueName()
        {
            // Updates, merges and exchange writes all share this one queue.
            return "main";
        }
    }
}
