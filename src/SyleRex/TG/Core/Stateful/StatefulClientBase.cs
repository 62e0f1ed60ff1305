/*
 * Base for service clients that wrap a StatelessTgClient and route its results through the shared
 * CredentialManager. Catch builds a callback that lets the credential manager record state from
 * each success and react to each HTTP failure before the caller's own handler runs. WithToken runs
 * work only after the mediator has made the credentials valid. The constructor does not assign
 * statelessClient, so it must be set before any call such as GetServiceInfo.
 */
using System;
using SyleRex.TG.Core.Credentials;
using SyleRex.TG.Core.Exceptions;
using SyleRex.TG.Core.Model;
using SyleRex.TG.Core.Model.Requests;
using SyleRex.TG.Core.Net;
using SyleRex.TG.Core.Stateless;

namespace SyleRex.TG.Core.Stateful
{
    public abstract class StatefulClientBase
    {
        protected readonly CredentialManager cm;
        protected readonly IStateManagerMediator stateManagerMediator;
        protected StatelessTgClient statelessClient;

        internal StatefulClientBase(IStateManagerMediator stateManagerMediator)
        {
            cm = stateManagerMediator.CredentialManager;
            this.stateManagerMediator = stateManagerMediator;
        }

        protected AsyncCallback<T> Catch<T>(SerializableRequest request, AsyncCallback<T> callback)
        {
            // CatchState runs before the caller's success handler, so credentials, token and clock
            // are already updated when the caller sees the response.
            var success = new Action<TGResponse<T>>(response => {
                cm.CatchState(response);
                ProtocolPolicy.Log("StatefulClientBase:: Success for {0}:{1}", request.GetType().FullName, request.RequestId);
                callback.Success(response);
            });

            var fail = new Action<Exception>(fault => {
                var failMsg = string.Format("StatefulClientBase:: Failure for {0}:{1}",
                                            request.GetType().FullName, request.RequestId);
                if (fault is ConnectionProblem) {
                    failMsg = "Bad connection: " + failMsg;
                }
                ProtocolPolicy.LogWarning(failMsg);
                // Only HttpException faults reach the credential manager, which may clear the
                // token or all credentials; the fault is then forwarded unchanged.
                var httpFault = fault as HttpException;
                if (httpFault != null) {
                    cm.HandleHttpException(httpFault);
                }
                callback.Fail(fault);
            });
            return new AsyncCallback<T>(success, fail, null);
        }

        protected void WithToken(Action callback)
        {
            try {
                // If the mediator reports success but the credentials are still not valid, the
                // action is skipped with only a warning, so the caller gets no signal either way.
                // Exceptions raised synchronously are logged and swallowed.
                stateManagerMediator.EnsureCredentialsValid(() => {
                    if (cm.HasAllCredentialsValid) {
                        ProtocolPolicy.Log("StatefulClientBase:: With token.");
                        callback();
                    } else {
                        ProtocolPolicy.LogWarning("StatefulClientBase:: We have no credentials");
                    }
                }, () => { ProtocolPolicy.LogError("StatefulClientBase:: Token update failed"); });
            } catch (Exception exception) {
                ProtocolPolicy.LogException(exception);
            }
        }

        //------------------------------------
        // GetInfo
        //------------------------------------

        public void GetServiceInfo(Action<TGResponse<ServiceInfo>> success, Action<Exception> fail)
        {
            var callback = new AsyncCallback<ServiceInfo>(success, fail, null);
            statelessClient.GetServiceInfo(Catch(new ServiceInfoRequest(), callback));
        }

        /// <summary>
        /// Tags which service a request belongs to, and is carried by AsyncResponse and
        /// AsyncException.
        /// </summary>
        public enum ServiceType
        {
            Fingerprint,
            Sonar,
            Vault,
            Vortex
        }
    }
}
