using System;
using System.Collections.Generic;
using EVDEFEN.json;
using EVDEFEN.Model;
using EVDEFEN.Net;
using SyleRex.TG.Tools;
using SyleRex.TG.Tools.JWT;
using UnityEngine;

namespace EVDEFEN {
	/// <summary>
	/// The stock policy: Newtonsoft JSON, the AES file cipher with the placeholder key, "Bearer"
	/// and "Signature" Authorization headers, and the log on Unity's console.
	/// </summary>
	public class UnityDebugProtocolPolicy : IProtocolPolicy {
		static readonly IJsonSerializer json = new SyleRex.TG.json.NewtonSoftJsonSerializer();
		static readonly Cryptography cryptography = new Cryptography("KEY_PLACEHOLDER_", "IV_PLACEHOLDER__");

		public IJsonSerializer Json() {
			return json;
		}

		public Cryptography Cryptography() {
			return cryptography;
		}

		public RequestParameters onRequest(RequestParameters parameters) {
			return parameters;
		}

		public HttpResponse<T> OnResponse<T>(HttpResponse<T> response) {
			return response;
		}

		public TGResponse<T> ConvertResponse<T>(HttpResponse<T> response) {
			return new TGResponse<T>(response, "X-Jwt");
		}

		public Dictionary<string, string> CreateSignature(string signature) {
			return new Dictionary<string, string> { { "Authorization", "Signature " + signature } };
		}

		public Dictionary<string, string> CreateJwt(string jwt) {
			return new Dictionary<string, string> { { "Authorization", "Bearer " + jwt } };
		}

		public virtual void OnException(Exception ex) {
			Debug.LogException(ex);
		}

		public T ReadJwt<T>(string encodedToken) {
			return json.Deserialize<T>(JsonWebToken.Decode(encodedToken));
		}

		public virtual void Log(string s) {
			Debug.Log(s);
		}

		public virtual void Log(string format, object arg0) {
			Debug.Log(string.Format(format, arg0));
		}

		public virtual void Log(string format, params object[] arg) {
			Debug.Log(string.Format(format, arg));
		}

		/// <summary>
		/// The server reports an identity it cannot read back consistently with an
		/// InconsistentPrimaryRead failure; the stored identity is then of no use.
		/// </summary>
		public bool IsIdentityBroken(HandledHttpException exception) {
			var failures = exception.Meta == null ? null : exception.Meta["failures"];
			return failures != null && failures.ToString().Contains("InconsistentPrimaryRead");
		}
	}
}
