/*
 * Bundles the pluggable pieces of a request protocol: a JSON serializer and a cryptography
 * provider, hooks that transform outgoing RequestParameters and incoming HttpResponse values,
 * conversion to TGResponse, builders for signature and JWT header dictionaries, JWT reading,
 * exception handling, logging, and a test for broken identity.
 */
using System;
using System.Collections.Generic;
using EVDEFEN.json;
using EVDEFEN.Model;
using EVDEFEN.Net;
using SyleRex.TG.Tools;

namespace EVDEFEN {
	public interface IProtocolPolicy {
		IJsonSerializer Json ();

		Cryptography Cryptography ();

		RequestParameters onRequest ( RequestParameters parameters );

		HttpResponse<T> OnResponse<T> ( HttpResponse<T> response );

		TGResponse<T> ConvertResponse<T> ( HttpResponse<T> response );

		Dictionary<string, string> CreateSignature ( string signature );

		Dictionary<string, string> CreateJwt ( string jwt );

		void OnException ( Exception ex );

		T ReadJwt<T> ( string encodedToken );

		void Log ( string s );

		void Log ( string format, object arg0 );

		void Log ( string format, params object[] arg );

		bool IsIdentityBroken ( HandledHttpException exception );
	}
}
