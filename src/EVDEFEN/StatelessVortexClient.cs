/*
 * Sends signed events to the events path. The event is wrapped with its appId in an AppRequest and
 * serialized with ProtocolPolicy's JSON serializer. The trimmed text is signed with the instance's
 * salt and the caller's signatureKey. The signature header is renamed from Authorization to
 * X-Authorization and merged into the JWT headers.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using EVDEFEN.Model;
using EVDEFEN.Net;
using static EVDEFEN.Net.Http;
using SyleRex.TG.Core.Model.Responses.Vortex;
using SyleRex.TG.Tools;
using AppRequest = SyleRex.TG.Core.Model.AppRequest;

namespace EVDEFEN
{
    public class StatelessVortexClient : StatelessTgClientBase
    {
        /// <summary>
        /// Fixed for the life of the instance and fed into every signature this client computes.
        /// </summary>
        private readonly string salt;
        public StatelessVortexClient (Uri endpoint, string salt) : base (endpoint) {
            this.salt = salt;
        }


        public TGResponse<VortexEventId> Submit(VortexEvent @event, String appId, string jwt, string signatureKey)
        {
            var data = new AppRequest(appId, @event);
            // The signature covers this trimmed JSON text, while the data object itself is what
            // gets handed to http as the body.
            string text = ProtocolPolicy.Instance.Json().Serialize(data).Trim();
            string signature = Signature.computeSignature(text, salt, signatureKey);

            var signatureHeaders = CreateSignature(signature);
            // CreateSignature yields the value under Authorization; it is copied to
            // X-Authorization and the original key is dropped before merging with the JWT headers.
            signatureHeaders["X-Authorization"] = signatureHeaders["Authorization"];
            signatureHeaders.Remove ("Authorization");

            var response = http.InvokeSync<VortexEventId>(Method.PUT, uri("events"), CreateJwt(jwt).Merge(signatureHeaders), data);
            return response;
        }

        public void SubmitAsync(VortexEvent @event, String appId, string jwt, string signatureKey, AsyncCallback<VortexEventId> callback)
        {
            var data = new AppRequest(appId, @event);
            string text = ProtocolPolicy.Instance.Json().Serialize(data).Trim();
            string signature = Signature.computeSignature(text, salt, signatureKey);

            var signatureHeaders = CreateSignature(signature);
            // Same header move as in Submit; the two methods must build identical signature
            // headers.
            signatureHeaders["X-Authorization"] = signatureHeaders["Authorization"];
            signatureHeaders.Remove ("Authorization");

            http.InvokeAsync<VortexEventId>(Method.POST, uri("events"), CreateJwt(jwt).Merge(signatureHeaders), data, callback);
        }
    }
}
