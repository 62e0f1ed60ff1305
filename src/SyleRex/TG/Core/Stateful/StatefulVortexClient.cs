/*
 * Sends Vortex events. Submit builds the request inside the WithToken action and stamps the
 * credential manager's AppId on it. It sends the JWT both as the bearer token and as the signature
 * key, together with the environment's salt, so StatelessTgClient adds a signature header.
 */
using SyleRex.TG.Core.Exceptions;
using SyleRex.TG.Core.Model;
using SyleRex.TG.Core.Model.Requests.Vortex;
using SyleRex.TG.Core.Model.Responses.Sonar;
using SyleRex.TG.Core.Model.Responses.Vortex;
using SyleRex.TG.Core.Net;
using SyleRex.TG.Core.Stateless;
using SyleRex.TG.Mediator;
using SyleRex.TG.Tools;
using System;
using UnityEngine;

namespace SyleRex.TG.Core.Stateful
{
    public class StatefulVortexClient : StatefulClientBase
    {
        /// <summary>
        /// Salt taken from the environment and passed with every Submit, so every Vortex request is
        /// signed.
        /// </summary>
        private readonly string salt;

        internal StatefulVortexClient(Environment.IEnvironment environment, IStateManagerMediator stateManagerMediator)
            : base(stateManagerMediator)
        {
            salt = environment.Salt;
            statelessClient = new StatelessTgClient(environment.Vortex);
        }

        public void Submit(VortexEvent vortexEvent,
                           Action<TGResponse<VortexEventId>> onSuccess, Action<Exception> onFail)
        {
            WithToken(() => {
                var request = new VortexEventRequest(vortexEvent);
				request.AppId = cm.AppId;
                Console.WriteLine("cm.AppId " + cm.AppId);
                Console.WriteLine("cm.PrimaryId " + cm.PrimaryId);

                var callback = new AsyncCallback<VortexEventId>(
                    onSuccess,
                    onFail);
                request.AppId = cm.AppId;
                statelessClient.SendRequest(
                    request,
                    cm.Jwt,
                    Catch(request, callback),
                    salt, cm.Jwt);
            });
        }
    }
}
