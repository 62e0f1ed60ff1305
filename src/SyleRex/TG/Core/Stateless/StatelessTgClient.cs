/*
 * Performs the HTTP calls for one service endpoint. It builds a v1 URL from a request's path and
 * parameters, turns an optional JWT into a Bearer Authorization header, and optionally adds a
 * signature computed over the serialized body. It then hands everything to one shared Http
 * instance with the caller's AsyncCallback, keeping no per-call state.
 */
using System.Collections.Generic;
using System.Dynamic;
using UnityEngine;
using Newtonsoft.Json;
using SyleRex.TG.Core.Exceptions;
using SyleRex.TG.Core.Model;
using SyleRex.TG.Core.Model.Requests;
using SyleRex.TG.Core.Model.Responses;
using SyleRex.TG.Core.Net;
using SyleRex.TG.Core.Credentials;
using System;
using System.Collections.Specialized;
using SyleRex.TG.Tools;

namespace SyleRex.TG.Core.Stateless
{
    public sealed class StatelessTgClient
    {
        private const string AUTHORIZATION_KEY = "Authorization";
        private const string X_AUTHORIZATION_KEY = "X-Authorization";

        private readonly Uri endpoint;

        public StatelessTgClient(Uri endpoint)
        {
            this.endpoint = endpoint;
        }

        private static readonly Dictionary<String, String> emptyHeaders = new Dictionary<string, string>();
        private static readonly Http http = new Http();

        /// <summary>
        /// Setting UriBuilder.Path replaces any path already in the endpoint, so an endpoint whose
        /// path is /api still yields /v1/orders for the path orders. The query is set only when
        /// parameters are given.
        /// </summary>
        private string Uri(string path, NameValueCollection parameters = null)
        {
            var builder = new UriBuilder(endpoint)
            {
                Path = "v1/" + path,
            };
            if (parameters != null) builder.Query = parameters.ToQueryString();
            return builder.Uri.ToString();
        }

        public void SendRequest<T>(BaseRequest request,
                                   string jwt,
                                   AsyncCallback<T> callback,
                                   string salt = null,
                                   string signatureKey = null)
        {
            object body = request.Body;
            var jwtHeaders = CreateJwt(jwt);

            // Signing needs both salt and key. If either is missing, the request goes out with
            // only the JWT header, if any.
            if (salt != null && signatureKey != null)
            {
                // The signature covers the trimmed serialization of the same body object that Http
                // later sends.
                string toSign = ProtocolPolicy.Json.Serialize(body).Trim();
                String signature = SyleRex.TG.Tools.Signature.computeSignature(toSign, salt, signatureKey);
                var signHead = CreateSignature(signature);
                if (signHead != null)
                {
                    jwtHeaders = MergeSigns(jwtHeaders, signHead);
                }
            }

            http.Invoke(request.Method, Uri(request.Path, request.Parameters), jwtHeaders, body, callback);
        }

        /// <summary>
        /// With both a JWT and a signature, the Bearer value stays in Authorization and the
        /// signature moves to X-Authorization. With no JWT, the signature takes Authorization. Any
        /// other header in either dictionary is dropped.
        /// </summary>
        private Dictionary<string, string> MergeSigns(Dictionary<string, string> jwt, Dictionary<string, string> salt)
        {
            Dictionary<string, string> result = new Dictionary<string, string>();
            if (jwt != null && jwt.ContainsKey(AUTHORIZATION_KEY))
            {
                result.Add(AUTHORIZATION_KEY, jwt[AUTHORIZATION_KEY]);
            }
            if (salt != null && salt.ContainsKey(AUTHORIZATION_KEY))
            {
                string headerKey = result.ContainsKey(AUTHORIZATION_KEY) ? X_AUTHORIZATION_KEY : AUTHORIZATION_KEY;
                result.Add(headerKey, salt[AUTHORIZATION_KEY]);
            }
            return result;
        }

        public void GetServiceInfo(AsyncCallback<ServiceInfo> callback)
        {
            http.Invoke(
                Http.Method.GET,
                Uri("info"),
                emptyHeaders,
                null,
                callback);
        }

        private static Dictionary<String, String> CreateSignature(String signature)
        {
            Dictionary<String, String> dictionary = new Dictionary<String, String>();
            dictionary.Add(AUTHORIZATION_KEY, String.Format("Signature {0}", signature));
            return dictionary;
        }

        private static Dictionary<string, string> CreateJwt(string jwt)
        {
            var headers = new Dictionary<string, string>();
            if(jwt != null)
            {
                headers.Add("Authorization", string.Format("Bearer {0}", jwt));
            }
            return headers;
        }
    }
}
