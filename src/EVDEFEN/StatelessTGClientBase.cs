/*
 * Common base for the stateless clients: it holds the service endpoint, builds versioned request
 * URLs, and exposes the shared HTTP helper and header builders. Derived classes pass these into
 * each call.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using EVDEFEN.Model;
using EVDEFEN.Net;
using SyleRex.TG.Tools;
using ServiceInfo = SyleRex.TG.Core.Model.ServiceInfo;
using Method = EVDEFEN.Net.Http.Method;

namespace EVDEFEN {
	public class StatelessTgClientBase {
		protected readonly System.Uri endpoint;

		protected StatelessTgClientBase(System.Uri endpoint) {
			this.endpoint = endpoint;
		}

		/// <summary>
		/// Static and shared by every client instance, so adding entries to it would change the
		/// headers of all unauthenticated calls.
		/// </summary>
		protected static readonly Dictionary<string, string> EmptyHeaders = new Dictionary<string, string>();
		protected static readonly Http http = new Http();

		protected string uri(string path, NameValueCollection parameters = null) {
			var ub = new System.UriBuilder (endpoint);
			// Assigning Path replaces any path already in endpoint, so "identities" becomes
			// "/v1/identities" under the endpoint's host.
			ub.Path = "v1/" + path;
			if (parameters != null) {
				ub.Query = parameters.ToQueryString ();
			}

			return ub.Uri.ToString ();
		}

		public TGResponse<ServiceInfo> GetServiceInfo() {
			var ret = http.InvokeSync<ServiceInfo> (Method.GET, uri ("info"), EmptyHeaders, null);
			return ret;
		}

		public void GetServiceInfoAsync(AsyncCallback<ServiceInfo> callback) {
			http.InvokeAsync<ServiceInfo> (Method.GET, uri ("info"), EmptyHeaders, null, callback);
		}

		protected static Dictionary<string, string> CreateSignature(string signature) {
			return ProtocolPolicy.Instance.CreateSignature(signature);
		}

		protected static Dictionary<string, string> CreateJwt(string jwt) {
			return ProtocolPolicy.Instance.CreateJwt(jwt);
		}
	}
}
