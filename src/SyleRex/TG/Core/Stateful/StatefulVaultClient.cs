/*
 * Wraps the Vault service for reads, writes, payments and exchanges. Each call becomes a request
 * object plus an AsyncCallback built from onSuccess and onFail, sent with the stored JWT, and most
 * calls send from inside WithToken. Writes are serialized: CompositeUpdate and Merge set
 * VaultBlocked under the object's lock and stamp the last known vault version on the payload as
 * the expected version. Only the unlocking handler clears the flag, so at most one write is in
 * flight. CompositeGet also rejects any response carrying the locked-vault version before the
 * caller sees it.
 */
using Newtonsoft.Json.Linq;
using SyleRex.TG.Core.Exceptions;
using SyleRex.TG.Core.Model;
using SyleRex.TG.Core.Model.Requests.Vault;
using SyleRex.TG.Core.Model.Responses.Vault;
using SyleRex.TG.Core.Model.Responses.Vortex;
using SyleRex.TG.Core.Net;
using SyleRex.TG.Core.Stateless;
using SyleRex.TG.Mediator;
using SyleRex.TG.Tools;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
using GetPaymentsResponse = SyleRex.TG.Core.Model.Responses.Vault.GetPaymentsResponse;

namespace SyleRex.TG.Core.Stateful
{
    public class StatefulVaultClient : StatefulClientBase
    {
        /// <summary>
        /// True while a CompositeUpdate or Merge awaits its response. It is set only inside lock
        /// (this) and cleared only by the Both hook that CreateUnlockingHandler attaches.
        /// </summary>
        private bool vaultBlocked;

        public StatefulVaultClient(Environment.IEnvironment environment, IStateManagerMediator stateManagerMediator) : base(stateManagerMediator)
        {
            statelessClient = new StatelessTgClient(environment.Vault);
            VaultBlocked = false;
        }

        /// <summary>
        /// Synchronized accessors lock on the instance, which is the same monitor as lock (this) in
        /// the write methods. Because that monitor is reentrant, using the property inside lock
        /// (this) does not block.
        /// </summary>
        private bool VaultBlocked
        {   [MethodImpl(MethodImplOptions.Synchronized)]
            get { return vaultBlocked; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set { vaultBlocked = value; }
        }

        /// <summary>
        /// The read calls share one pattern: build the request, pair onSuccess and onFail in an
        /// AsyncCallback, and send it with cm.Jwt, wrapped by Catch, from inside WithToken.
        /// </summary>
        public void PublicGet(AllPrimaryIds ids,
                              Action<TGResponse<PlainGetResponse>> onSuccess, Action<Exception> onFail)
        {
            var request = new PublicGetRequest(ids);
            var callback = new AsyncCallback<PlainGetResponse>(
                onSuccess,
                onFail);

            WithToken(() => statelessClient.SendRequest(
                request,
                cm.Jwt,
                Catch<PlainGetResponse>(request, callback)));
        }

        public void CompositeGet(List<string> types, Action<TGResponse<CompositeGetResponse>> onSuccess = null, Action<Exception> onFail = null)
        {
            var request = types != null ? new CompositeGetRequest(types) : new CompositeGetRequest();
            var callback = new AsyncCallback<CompositeGetResponse>(
                onSuccess,
                onFail);

            // LockedCallback wraps the result of Catch, so the locked-version check runs on the
            // response first. Only a response with no locked entry is handed on to Catch's
            // callback.
            WithToken(() => statelessClient.SendRequest(
                request,
                cm.Jwt,
                LockedCallback(Catch(request, callback))));


        }
        /// <summary>
        /// Returns a new callback that scans every entry of response.Content and forwards the
        /// response to callback only when no entry's version equals GuidUtils.LOCKED_VAULT_UUID.
        /// Faults pass straight through, and a null callback is allowed.
        /// </summary>
        public static AsyncCallback<CompositeGetResponse> LockedCallback(AsyncCallback<CompositeGetResponse> callback)
        {
            var handler = new AsyncCallback<CompositeGetResponse>(response =>
            {
                foreach (var pair in response.Content)
                {
                    // One matching entry is enough. In a three-entry response whose second entry
                    // matches, the loop throws on the second entry and callback.Success never runs
                    // for that response.
                    if (pair.Value.GetVersion().Equals(GuidUtils.LOCKED_VAULT_UUID))
                    {
                        Console.WriteLine("LockedVaultVersionException!");
                        // The exception is thrown inside the success handler, so it leaves through
                        // whatever invokes that handler rather than through callback.Fail.
                        throw new LockedVaultVersionException("Token has expired. Got locked vault uuid. You have to update your identity information");
                    }
                }

                if (callback != null) callback.Success(response);
            },
            fault =>
            {
                if (callback != null) callback.Fail(fault);
            });

            return handler;
        }

        public void PlainGet(string requestId,
                             Action<TGResponse<PlainGetResponse>> onSuccess = null, Action<Exception> onFail = null)
        {
            var request = requestId != null ? new PlainGetRequest(requestId) : new PlainGetRequest();
            var callback = new AsyncCallback<PlainGetResponse>(
                onSuccess,
                onFail);

            WithToken(() => statelessClient.SendRequest(
                request,
                cm.Jwt,
                Catch(request, callback)));
        }

        public void CompositeUpdate(CompositeUpdate update, string requestId,
                                    Action<TGResponse<VaultOperationResult>> onSuccess = null,
                                    Action<Exception> onFail = null)
        {
            var request = requestId != null ? new CompositeUpdateRequest(update, requestId) : new CompositeUpdateRequest(update);
            var callback = new AsyncCallback<VaultOperationResult>(
                onSuccess,
                onFail);

            // VaultBlocked is checked and set under the same lock, so two threads calling
            // CompositeUpdate or Merge at once cannot both pass the check.
            WithToken(() =>
            {
                lock (this)
                {
                    if (!VaultBlocked)
                    {
                        VaultBlocked = true;

                        SetVaultVersion(request.Update);

                        statelessClient.SendRequest(
                            request,
                            cm.Jwt,
                            Catch(request, CreateUnlockingHandler(callback)));
                    }
                    else
                    {
                        // A write that arrives while another is in flight is only logged. No
                        // request is sent, and neither its onSuccess nor its onFail is called.
                        ProtocolPolicy.LogWarning("StatefulVaultClient:: VaultBlocked! Update request: " + request.Update);
                    }                    
                }
            });
        }

        public void Merge(Merge merge,
                          Action<TGResponse<VaultOperationResult>> onSuccess = null, Action<Exception> onFail = null)
        {
            var request = new MergeRequest(merge);
            var callback = new AsyncCallback<VaultOperationResult>(
                onSuccess,
                onFail);

            WithToken(() =>
            {
                lock (this)
                {
                    if (!VaultBlocked)
                    {
                        VaultBlocked = true;

                        // Merge stamps the expected version on the composite part of its payload,
                        // using the same SetVaultVersion as CompositeUpdate.
                        SetVaultVersion(request.Merge.composite);

                        statelessClient.SendRequest(
                            request,
                            cm.Jwt,
                            Catch(request, CreateUnlockingHandler(callback)));
                    }
                    else
                    {
                        ProtocolPolicy.LogWarning("StatefulVaultClient:: VaultBlocked! Merge request: " + request.Merge.ToString());
                    }
                }
            });
        }

        public void GetSingleMeta(String id, Action<TGResponse<GetSingleMetaResponse>> onSuccess = null, Action<Exception> onFail = null)
        {
            var request = new GetSingleMetaRequest(id);
            var callback = new AsyncCallback<GetSingleMetaResponse>(
                onSuccess,
                onFail);
            WithToken(() => statelessClient.SendRequest(
                request,
                cm.Jwt,
                Catch(request, callback)));
        }

        public void GetMeta(MetaFilter filter, Action<TGResponse<GetMetaResponse>> onSuccess = null, Action<Exception> onFail = null)
        {
            var request = new GetMetaRequest(filter);
            WithToken(() =>
                      {
                          // The callback is built inside the WithToken action, so a fresh
                          // AsyncCallback is made each time that action runs.
                          var callback = new AsyncCallback<GetMetaResponse>(
                              onSuccess,
                              onFail);
                          statelessClient.SendRequest(
                              request,
                              cm.Jwt,
                              Catch(request, callback));
                      });
        }

        public void GetSinglePayment(String paymentId, Action<TGResponse<GetSinglePaymentResponse>> onSuccess = null,
            Action<Exception> onFail = null)
        {
            var request = new GetSinglePaymentRequest(paymentId);
            var callback = new AsyncCallback<GetSinglePaymentResponse>(
                onSuccess,
                onFail);
            WithToken(() => statelessClient.SendRequest(
                request,
                cm.Jwt,
                Catch(request, callback)));
        }

        public void VerifySinglePayment(PaymentModel payment, String paymentId,
            Action<TGResponse<VerifySinglePaymentResponse>> onSuccess = null,
            Action<Exception> onFail = null)
        {
            var request = new VerifySinglePaymentRequest(payment, paymentId);
            // The app id comes from BackendController.AppId, not from the credential manager.
            request.AppId = BackendController.AppId;
            var callback = new AsyncCallback<VerifySinglePaymentResponse>(
                onSuccess,
                onFail);
            // This request is sent directly rather than through WithToken, and with a null JWT, so
            // CreateJwt adds no Authorization header.
            statelessClient.SendRequest(
                request,
                null,
                Catch(request, callback));
        }

        public void GetPayments(String requestId = null, Action<TGResponse<GetPaymentsResponse>> onSuccess = null,
            Action<Exception> onFail = null)
        {
            var request = requestId != null ? new GetPaymentsRequest(requestId) : new GetPaymentsRequest();
            var callback = new AsyncCallback<GetPaymentsResponse>(
                onSuccess,
                onFail);
            WithToken(() => statelessClient.SendRequest(
                request,
                cm.Jwt,
                Catch(request, callback)));
        }

        public void GetExchange(String targetUser, String group, String appId,
            Action<TGResponse<GetExchangeResponse>> onSuccess = null,
            Action<Exception> onFail = null)
        {
            var request = new GetExchangeRequest(targetUser, group, appId);
            var callback = new AsyncCallback<GetExchangeResponse>(
                onSuccess,
                onFail);
            WithToken(() => statelessClient.SendRequest(
                request,
                cm.Jwt,
                Catch(request, callback)));
        }

        public void DeleteExchange(List<ExchangeKey> exchanges,
            Action<TGResponse<DeleteExchangeResponse>> onSuccess = null,
            Action<Exception> onFail = null)
        {
            var request = new DeleteExchangeRequest(exchanges);
            var callback = new AsyncCallback<DeleteExchangeResponse>(
                onSuccess,
                onFail);
            WithToken(() => statelessClient.SendRequest(
                request,
                cm.Jwt,
                Catch(request, callback)));
        }

        public void PutExchange(String identifier, String targetUser, String group, String appId, JObject data,
            Action<TGResponse<PutExchangeResponse>> onSuccess = null,
            Action<Exception> onFail = null)
        {
            var request = new PutExchangeRequest(identifier, targetUser, group, appId, data);
            var callback = new AsyncCallback<PutExchangeResponse>(
                onSuccess,
                onFail);
            WithToken(() => statelessClient.SendRequest(
                request,
                cm.Jwt,
                Catch(request, callback)));
        }

        /// <summary>
        /// Sets the callback's Both hook to clear VaultBlocked under the lock and returns the same
        /// instance. Any Both hook already set on it is replaced.
        /// </summary>
        private AsyncCallback<VaultOperationResult> CreateUnlockingHandler(AsyncCallback<VaultOperationResult> callback)
        {
            callback.Both = () =>
            {
                lock (this)
                {
                    VaultBlocked = false;
                }
            };
            return callback;
        }

        /// <summary>
        /// Copies LastKnownVaultVersion from the credential manager into expectedVersion, falling
        /// back to GuidUtils.ZERO_UUID when no version is stored.
        /// </summary>
        private void SetVaultVersion(CompositeUpdate request)
        {
            string vaultVersion = stateManagerMediator.CredentialManager.LastKnownVaultVersion ?? GuidUtils.ZERO_UUID;
            request.expectedVersion = vaultVersion;
        }

    }
}
