/*
 * Wraps the identity service's endpoints in pairs: one method blocks and returns a TGResponse, and
 * its Async twin builds the same request and hands the result to a callback. Each operation wraps
 * its arguments in an AppRequest keyed by appId. Calls are authenticated in one of three ways: no
 * headers for creation and mapping, a header built from a computed signature for logins, or a JWT
 * header for calls on an existing identity. Login and post-login calls are therefore ordered: a
 * login is expected to come first so the caller has a JWT for the rest.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using EVDEFEN.Model;
using EVDEFEN.Net;
using SyleRex.TG.Core.Model.Responses.Vortex;
using SyleRex.TG.Tools;
using AppRequest = SyleRex.TG.Core.Model.AppRequest;
using Method = EVDEFEN.Net.Http.Method;

namespace EVDEFEN {

    public class StatelessFingerprintClient : StatelessTgClientBase {
		/// <summary>
		/// Set once per client and mixed into every login signature, so all logins made through
		/// this instance share it.
		/// </summary>
		readonly string salt;
		public StatelessFingerprintClient(System.Uri endpoint, string salt) : base(endpoint) {
			this.salt = salt;
		}

		/// <summary>
		/// Sends no auth headers; the SecondaryIdentifier travels inside the AppRequest body and is
		/// POSTed to the collection path.
		/// </summary>
		public TGResponse<FullIdentity> CreateIdentity(string appId, SecondaryIdentifier sid) {
			var payload = new AppRequest(appId, sid);
			var ret = http.InvokeSync<FullIdentity> (Method.POST, uri ("identities"), EmptyHeaders, payload);
			return ret;
		}

		public void CreateIdentityAsync(string appId, SecondaryIdentifier sid, AsyncCallback<FullIdentity> callback) {
			var payload = new AppRequest(appId, sid);
			http.InvokeAsync<FullIdentity> (Method.POST, uri ("identities"), EmptyHeaders, payload, callback);
		}

        /// <summary>
        /// The signature is computed over the trimmed JSON of the same AppRequest that is sent as
        /// the body, with a null payload, so the signed text and the request must be built from the
        /// same appId. Changing the request between signing and sending would make them disagree.
        /// </summary>
        public TGResponse<Identity> LoginByPrimaryId(string primaryId, string appId, string signatureKey) {
			var request = new AppRequest(appId, null);
			var json_str = ProtocolPolicy.Instance.Json().Serialize(request).Trim();
			var signature = Signature.computeSignature(json_str, salt, signatureKey);

			// The same path is used by RetrieveIdentity; only the header type (signature here, JWT
			// there) and response type differ.
			var ret = http.InvokeSync<Identity>(Method.POST, uri ("identities/" + primaryId), CreateSignature (signature), request);
			return ret;
        }

		public void LoginByPrimaryIdAsync(string primaryId, string appId, string signatureKey, AsyncCallback<Identity> callback){
			var request = new AppRequest(appId, null);
			var json_str = ProtocolPolicy.Instance.Json().Serialize(request).Trim();
			var signature = Signature.computeSignature(json_str, salt, signatureKey);

			http.InvokeAsync<Identity>(Method.POST, uri ("identities/" + primaryId), CreateSignature (signature), request, callback);
		}
	    
	    /// <summary>
	    /// A plain secondary-id login is the update variant with null data, so both share one
	    /// signing and URL path.
	    /// </summary>
	    public TGResponse<Identity> LoginBySecondaryId(string secondaryId, string appId, string signatureKey) {
		    
		    return LoginBySecondaryIdWithUpdate(secondaryId, null, appId, signatureKey);
	    }

	    public void LoginBySecondaryIdAsync(string secondaryId, string appId, string signatureKey, AsyncCallback<Identity> callback) {

		    LoginBySecondaryIdWithUpdateAsync(secondaryId, null, appId, signatureKey, callback);
	    }
	    
	    /// <summary>
	    /// Unlike the primary-id login, the id goes in the query string as "id" rather than in the
	    /// path, and any SecondaryIdData becomes the request payload and therefore part of what is
	    /// signed.
	    /// </summary>
	    public TGResponse<Identity> LoginBySecondaryIdWithUpdate(string secondaryId, SecondaryIdData data, string appId, string signatureKey) {
			var request = new AppRequest(appId, data);
			var json_str = ProtocolPolicy.Instance.Json().Serialize(request).Trim();
			var signature = Signature.computeSignature(json_str, salt, signatureKey);

		    var queryParams = new NameValueCollection ();
		    queryParams.Add ("id", secondaryId);

			var ret = http.InvokeSync<Identity>(Method.POST, uri ("identities/secondary", queryParams), CreateSignature (signature), request);
			return ret;
	    }

	    public void LoginBySecondaryIdWithUpdateAsync(string secondaryId, SecondaryIdData data, string appId, string signatureKey, AsyncCallback<Identity> callback) {
			var request = new AppRequest(appId, data);
			var json_str = ProtocolPolicy.Instance.Json().Serialize(request).Trim();
			var signature = Signature.computeSignature(json_str, salt, signatureKey);

		    var queryParams = new NameValueCollection ();
		    queryParams.Add ("id", secondaryId);

			 http.InvokeAsync<Identity>(Method.POST, uri ("identities/secondary", queryParams), CreateSignature (signature), request, callback);
	    }

		/// <summary>
		/// Uses POST rather than GET because the AppRequest carrying appId must travel in the body.
		/// A JWT replaces the signature, so it assumes a prior login.
		/// </summary>
		public TGResponse<FullIdentity> RetrieveIdentity(string primaryId, string appId, string jwt) {
			var request = new AppRequest(appId, null);

			var ret = http.InvokeSync<FullIdentity> (Method.POST, uri ("identities/" + primaryId), CreateJwt (jwt), request);
			return ret;
		}

		public void RetrieveIdentityAsync(string primaryId, string appId, string jwt, AsyncCallback<FullIdentity> callback) {
			var request = new AppRequest(appId, null);

			http.InvokeAsync<FullIdentity> (Method.POST, uri ("identities/" + primaryId), CreateJwt (jwt), request, callback);
		}

		public TGResponse<FullIdentity> BindIdentity(string primaryId, SecondaryIdentifier secondaryIdentifier, bool dryRun, string appId, string jwt) {
			var request = new AppRequest(appId, secondaryIdentifier);

			var queryParams = new NameValueCollection();
			// With dryRun false, no parameter is added at all; the empty collection is still
			// passed to uri, which still assigns a query from it.
			if (dryRun) {
				queryParams.Add ("dryRun", "true");
			}
			// PATCH to the identity's bind sub-path attaches the given secondary identifier to the
			// primary id named in the URL.
			var ret = http.InvokeSync<FullIdentity> (Method.PATCH, uri ("identities/" + primaryId + "/bind", queryParams), CreateJwt (jwt), request);
			return ret;
		}

		public void BindIdentityAsync(string primaryId, SecondaryIdentifier secondaryIdentifier, bool dryRun, string appId, string jwt, AsyncCallback<FullIdentity> callback) {
			var request = new AppRequest(appId, secondaryIdentifier);

			var queryParams = new NameValueCollection();
			if (dryRun) {
				queryParams.Add ("dryRun", "true");
			}
			 http.InvokeAsync<FullIdentity> (Method.PATCH, uri ("identities/" + primaryId + "/bind", queryParams), CreateJwt (jwt), request, callback);
		}

		/// <summary>
		/// A read with no body, so appId is not sent; the context is selected by the "id" query
		/// parameter.
		/// </summary>
		public TGResponse<ContextData> GetContext(string primaryId, string contextId, string jwt) {
			var queryParams = new NameValueCollection();
			queryParams.Add ("id", contextId);

			var ret = http.InvokeSync<ContextData> (Method.GET, uri ("identities/" + primaryId + "/contexts", queryParams), CreateJwt (jwt), null);
			return ret;
		}

		public void GetContextAsync(string primaryId, string contextId, string jwt, AsyncCallback<ContextData> callback) {
			var queryParams = new NameValueCollection();
			queryParams.Add ("id", contextId);

			http.InvokeAsync<ContextData> (Method.GET, uri ("identities/" + primaryId + "/contexts", queryParams), CreateJwt (jwt), null, callback);
		}
		/// <summary>
		/// PUT replaces the context named by contextId with the given dictionary, which is sent as
		/// the AppRequest payload.
		/// </summary>
		public TGResponse<Identity> SetContext(string primaryId, string contextId, Dictionary<string, object> context, string appId, string jwt) {
			var request = new AppRequest(appId, context);
			var queryParams = new NameValueCollection();
			queryParams.Add ("id", contextId);

			var ret = http.InvokeSync<Identity> (Method.PUT, uri ("identities/" + primaryId + "/contexts", queryParams), CreateJwt (jwt), request);
			return ret;
		}

		public void SetContextAsync(string primaryId, string contextId, Dictionary<string, object> context, string appId, string jwt, AsyncCallback<Identity> callback) {
			var request = new AppRequest(appId, context);
			var queryParams = new NameValueCollection();
			queryParams.Add ("id", contextId);

			http.InvokeAsync<Identity> (Method.PUT, uri ("identities/" + primaryId + "/contexts", queryParams), CreateJwt (jwt), request, callback);
		}
		/// <summary>
		/// Sends the list of secondary ids with no auth headers. The response maps each key to an
		/// AllPrimaryIds entry; which keys appear is decided by the server.
		/// </summary>
		public TGResponse<Dictionary<string, AllPrimaryIds>> MapSecondaryIds(List<string> secondaryIds, string appId) {
			var req = new AppRequest(appId, secondaryIds);
			var ret = http.InvokeSync<Dictionary<string, AllPrimaryIds>> (Method.POST, uri ("identities/map"), EmptyHeaders, req);
			return ret;
		}

		public void MapSecondaryIdsAsync(List<string> secondaryIds, string appId, AsyncCallback<Dictionary<string, AllPrimaryIds>> callback) {
			var req = new AppRequest(appId, secondaryIds);
			http.InvokeAsync<Dictionary<string, AllPrimaryIds>> (Method.POST, uri ("identities/map"), EmptyHeaders, req, callback);
		}
	}
}
