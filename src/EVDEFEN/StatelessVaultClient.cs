/*
 * Wraps the vault service's REST endpoints as pairs of blocking and callback-based calls. Each
 * call builds a relative path with uri(...), optional query parameters and headers, then hands
 * method, path, headers and body to the inherited http object. The blocking variants return the
 * TGResponse as received. The async variants pass the caller's callback straight through, except
 * CompositeGetAsync, which wraps it. Composite reads are the only calls that inspect the payload:
 * a slice carrying GuidUtils.LOCKED_VAULT_UUID as its version becomes a
 * LockedVaultVersionException. The class declares no fields, so every authenticated call takes its
 * jwt as an argument.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using Newtonsoft.Json.Linq;
using EVDEFEN.Model;
using EVDEFEN.Net;
using static EVDEFEN.Net.Http;
using SyleRex.TG.Core.Model.Responses.Vortex;
using SyleRex.TG.Tools;
using CompositeUpdate = SyleRex.TG.Core.Model.Responses.Vault.CompositeUpdate;
using Merge = SyleRex.TG.Core.Model.Responses.Vault.Merge;
using Meta = SyleRex.TG.Core.Model.Responses.Vault.Meta;
using Payment = SyleRex.TG.Core.Model.Responses.Vault.PaymentModel;
using ExchangeData = SyleRex.TG.Core.Model.Responses.Vault.ExchangeData;
using ExchangeKey = SyleRex.TG.Core.Model.Responses.Vault.ExchangeKey;
using LockedVaultVersionException = SyleRex.TG.Core.Exceptions.LockedVaultVersionException;
using UnhandledHttpException = SyleRex.TG.Core.Exceptions.UnhandledHttpException;

namespace EVDEFEN
{
    public class StatelessVaultClient : StatelessTgClientBase
    {
        public StatelessVaultClient (Uri endpoint) : base (endpoint) {}

        public TGResponse<VaultOperationResult> CompositeUpdate(CompositeUpdate update, string jwt)
        {
            // The CompositeUpdate object is the request body, sent with PUT to data/composite; the
            // JWT header comes from CreateJwt.
            var response = http.InvokeSync<VaultOperationResult>(Method.PUT, uri("data/composite"), CreateJwt(jwt), update);
            return response;
        }

        public void CompositeUpdateAsync(CompositeUpdate update, string jwt, AsyncCallback<VaultOperationResult> callback)
        {
            http.InvokeAsync<VaultOperationResult>(Method.PUT, uri("data/composite"), CreateJwt(jwt), update, callback);
        }

        public TGResponse<VaultOperationResult> Merge(Merge update, string jwt)
        {
            // Merge goes to its own data/merge path and is sent with POST, unlike the composite
            // update above.
            var response = http.InvokeSync<VaultOperationResult>(Method.POST, uri("data/merge"), CreateJwt(jwt), update);
            return response;
        }

        public void MergeAsync(Merge update, string jwt, AsyncCallback<VaultOperationResult> callback)
        {
            http.InvokeAsync<VaultOperationResult>(Method.POST, uri("data/merge"), CreateJwt(jwt), update, callback);
        }

        public TGResponse<Dictionary<string, CompositeGetResponse>> CompositeGet(List<string> types, string jwt)
        {
            // Each type is added under the same "type" key, and NameValueCollection.Add keeps
            // every value, so ["a","b"] gives one key holding two values. An empty list sends no
            // type parameter, and a null list throws before any request is made.
            var parameters = new NameValueCollection ();
            foreach (var type in types) {
                parameters.Add ("type", type);
            }

            var response = http.InvokeSync<Dictionary<string, CompositeGetResponse>>(Method.GET, uri("data/composite", parameters), CreateJwt(jwt), null);

            // This check runs only after the request has returned. One locked slice throws away
            // the whole response, including every slice that was not locked.
            foreach (KeyValuePair<string, CompositeGetResponse> slice in response.content)
            {
                if(slice.Value.GetVersion().Equals(GuidUtils.LOCKED_VAULT_UUID)) {
                    throw new LockedVaultVersionException("Token has expired. Got locked vault uuid. You have to update your identity information");
                }
            }

            return response;
        }

        /// <summary>
        /// identifier.id is appended as the last path segment and additionalIdentifiers become the
        /// JSON body, so this read is sent as POST.
        /// </summary>
        public TGResponse<Dictionary<string,Dictionary<string,JToken>>> PublicGet(AllPrimaryIds identifier, string jwt)
        {
            var response = http.InvokeSync<Dictionary<string,Dictionary<string,JToken>>>(Method.POST, uri("data/public/" + identifier.id), CreateJwt(jwt), identifier.additionalIdentifiers);
            return response;
        }

        public void PublicGetAsync(AllPrimaryIds identifier, string jwt, AsyncCallback<Dictionary<string,Dictionary<string,JToken>>> callback)
        {
            http.InvokeAsync<Dictionary<string,Dictionary<string,JToken>>>(Method.POST, uri("data/public/" + identifier.id), CreateJwt(jwt), identifier.additionalIdentifiers, callback);
        }

        public void CompositeGetAsync(List<string> types, string jwt, AsyncCallback<Dictionary<string, CompositeGetResponse>> callback)
        {
            var parameters = new NameValueCollection ();
            foreach (var type in types) {
                parameters.Add ("type", type);
            }

            // Wraps the caller's callback so async composite reads get the same locked-vault check
            // as CompositeGet before the caller sees any data.
            AsyncCallback<Dictionary<string, CompositeGetResponse>> c = new AsyncCallback<Dictionary<string, CompositeGetResponse>>(
                (response) => {


                    // An exception thrown in this loop leaves the lambda directly; this code does
                    // not pass it to callback.ErrorHandler.
                    foreach (KeyValuePair<string, CompositeGetResponse> slice in response.content)
                    {
                        if (slice.Value.GetVersion().Equals(GuidUtils.LOCKED_VAULT_UUID))
                        {
                            throw new LockedVaultVersionException("Token has expired. Got locked vault uuid. You have to update your identity information");
                        }
                    }

                    // A null callback is allowed, and the locked check above still runs for it.
                    if (callback != null) {
                        callback.ResponseHandler(response);
                    }
                },
                (fault) => {
                    if (callback != null) {
                        // Exception.GetBaseException returns the innermost exception. An
                        // UnhandledHttpException reaches the caller only when that innermost
                        // exception is a LockedVaultVersionException, and the caller then receives
                        // the unwrapped exception. Any other fault is forwarded as it is.
                        if(fault is UnhandledHttpException) {
                            if((fault as UnhandledHttpException).GetBaseException() is LockedVaultVersionException) {
                                callback.ErrorHandler((fault as UnhandledHttpException).GetBaseException());
                            }
                        } else {
                            callback.ErrorHandler(fault);
                        }
                    }
                }
            );

            // Uses the same path and query as CompositeGet, but with the wrapper c in place of the
            // caller's callback.
            http.InvokeAsync<Dictionary<string, CompositeGetResponse>>(Method.GET, uri("data/composite", parameters), CreateJwt(jwt), null, c);
        }

        public TGResponse<Dictionary<string, Dictionary<string, JToken>>> PlainGet(string jwt)
        {
            var response = http.InvokeSync<Dictionary<string,Dictionary<string,JToken>>>(Method.GET, uri("data/plain"), CreateJwt(jwt), null);
            return response;
        }

        public void PlainGetAsync(string jwt, AsyncCallback<Dictionary<string, Dictionary<string, JToken>>> callback)
        {
            http.InvokeAsync<Dictionary<string,Dictionary<string,JToken>>>(Method.GET, uri("data/plain"), CreateJwt(jwt), null, callback);
        }
        public TGResponse<Dictionary<string, Payment>> VerifySinglePayment(Payment payment, string appId, string paymentId)
        {
            // Payment verification sends EmptyHeaders and takes no jwt. The path is
            // data/payments/{appId}/{paymentId}/verify, and the payment is the body.
            var response = http.InvokeSync<Dictionary<string, Payment>>(Method.POST, uri("data/payments/" + appId + "/" + paymentId + "/verify"), EmptyHeaders, payment);
            return response;
        }

        public void VerifySinglePaymentAsync(Payment payment, string appId, string paymentId, AsyncCallback<Dictionary<string, Payment>> callback)
        {
            http.InvokeAsync<Dictionary<string, Payment>>(Method.POST, uri("data/payments/" + appId + "/" + paymentId + "/verify"), EmptyHeaders, payment, callback);
        }

        public TGResponse<Dictionary<string, Payment>> GetSinglePayment(string paymentId, string jwt)
        {
            // Fetches one payment by id, using the data/payments path with no body.
            var response = http.InvokeSync<Dictionary<string, Payment>>(Method.GET, uri("data/payments/" + paymentId), CreateJwt(jwt), null);
            return response;
        }

        public void GetSinglePaymentAsync(string paymentId, string jwt, AsyncCallback<Dictionary<string, Payment>> callback)
        {
            http.InvokeAsync<Dictionary<string, Payment>>(Method.GET, uri("data/payments/" + paymentId), CreateJwt(jwt), null, callback);
        }

        public TGResponse<Dictionary<string, Dictionary<string, Payment>>> GetPayments(string jwt)
        {
            var response = http.InvokeSync<Dictionary<string, Dictionary<string, Payment>>>(Method.GET, uri("data/payments"), CreateJwt(jwt), null);
            return response;
        }

        public void GetPaymentsAsync(string jwt, AsyncCallback<Dictionary<string, Dictionary<string, Payment>>> callback)
        {
            http.InvokeAsync<Dictionary<string, Dictionary<string, Payment>>>(Method.GET, uri("data/payments"), CreateJwt(jwt), null, callback);
        }

        public TGResponse<Dictionary<string, Meta>> GetSingleMeta(string id, string jwt)
        {
            // A single meta item is selected by an "id" query parameter on the same data/meta path
            // that GetMeta filters.
            var parameters = new NameValueCollection();
            parameters.Add("id", id);

            var response = http.InvokeSync<Dictionary<string, Meta>>(Method.GET, uri("data/meta", parameters), CreateJwt(jwt), null);
            return response;
        }

        public void GetSingleMetaAsync(string id, string jwt, AsyncCallback<Dictionary<string, Meta>> callback)
        {
            var parameters = new NameValueCollection();
            parameters.Add("id", id);

            http.InvokeAsync<Dictionary<string, Meta>>(Method.GET, uri("data/meta", parameters), CreateJwt(jwt), null, callback);
        }

        public TGResponse<Dictionary<string, Dictionary<string, Meta>>> GetMeta(MetaFilter filter, string jwt)
        {
            var parameters = new NameValueCollection();

            // Only filter fields that are not null become query parameters, so an empty filter
            // requests data/meta with no query. A null filter throws here.
            if (filter.type != null)
            {
                parameters.Add("type", filter.type);
            }

            if (filter.from != null)
            {
                // The cast runs only after the null check. TimeUtils.TsToString formats the
                // timestamp with the pattern shown, and "to" below uses the same pattern.
                parameters.Add("from", TimeUtils.TsToString((long)filter.from, "yyyy-MM-ddTHH:mm:ssZ"));
            }

            if (filter.to != null)
            {
                parameters.Add("to", TimeUtils.TsToString((long)filter.to, "yyyy-MM-ddTHH:mm:ssZ"));
            }

            var response = http.InvokeSync<Dictionary<string, Dictionary<string, Meta>>>(Method.GET, uri("data/meta", parameters), CreateJwt(jwt), null);
            return response;
        }

        public void GetMetaAsync(MetaFilter filter, string jwt, AsyncCallback<Dictionary<string, Dictionary<string, Meta>>> callback)
        {
            // Builds the same query as GetMeta; the two must change together or the blocking and
            // async results will differ.
            var parameters = new NameValueCollection();

            if (filter.type != null)
            {
                parameters.Add("type", filter.type);
            }
            if (filter.from != null)
            {
                parameters.Add("from", TimeUtils.TsToString((long)filter.from, "yyyy-MM-ddTHH:mm:ssZ"));
            }
            if (filter.to != null)
            {
                parameters.Add("to", TimeUtils.TsToString((long)filter.to, "yyyy-MM-ddTHH:mm:ssZ"));
            }

            http.InvokeAsync<Dictionary<string, Dictionary<string, Meta>>>(Method.GET, uri("data/meta", parameters), CreateJwt(jwt), null, callback);
        }

        public TGResponse<List<ExchangeData>> GetExchange(string targetUser, string context, string app, string jwt)
        {
            // app is an optional query parameter, while targetUser and context become the path
            // exchange/{targetUser}/{context}.
            var parameters = new NameValueCollection();

            if (app != null)
            {
                parameters.Add("app", app);
            }

            var response = http.InvokeSync<List<ExchangeData>>(Method.GET, uri("exchange/" + targetUser + "/" + context, parameters), CreateJwt(jwt), null);
            return response;
        }
        public void GetExchangeAsync(string targetUser, string context, string app, string jwt, AsyncCallback<List<ExchangeData>> callback)
        {
            var parameters = new NameValueCollection();

            if (app != null)
            {
                parameters.Add("app", app);
            }

            http.InvokeAsync<List<ExchangeData>>(Method.GET, uri("exchange/" + targetUser + "/" + context, parameters), CreateJwt(jwt), null, callback);
        }
        public TGResponse<JObject> DeleteExchange(List<ExchangeKey> keys, string jwt)
        {
            // The list of keys to delete travels as the body of the DELETE request.
            var response = http.InvokeSync<JObject>(Method.DELETE, uri("exchange"), CreateJwt(jwt), keys);
            return response;
        }
        public void DeleteExchangeAsync(List<ExchangeKey> keys, string jwt, AsyncCallback<JObject> callback)
        {
            http.InvokeAsync<JObject>(Method.DELETE, uri("exchange"), CreateJwt(jwt), keys, callback);
        }
        /// <summary>
        /// Writes data under exchange/{targetUser}/{context}/{key} using POST, with app as the same
        /// optional query parameter that GetExchange uses.
        /// </summary>
        public TGResponse<JObject> PutExchange(string targetUser, string context, string key, string app, JObject data, string jwt)
        {
            var parameters = new NameValueCollection();

            if (app != null)
            {
                parameters.Add("app", app);
            }

            var response = http.InvokeSync<JObject>(Method.POST, uri("exchange/" + targetUser + "/" + context + "/" + key, parameters), CreateJwt(jwt), data);
            return response;
        }
        public void PutExchangeAsync(string targetUser, string context, string key, string app, JObject data, string jwt, AsyncCallback<JObject> callback)
        {
            // Builds the same optional app parameter as PutExchange, then sends the request with
            // the caller's callback.
            var parameters = new NameValueCollection();

            if (app != null)
            {
                parameters.Add("app", app);
            }

            http.InvokeAsync<JObject>(Method.POST, uri("exchange/" + targetUser + "/" + context + "/" + key, parameters), CreateJwt(jwt), data, callback);
        }
    }
}
