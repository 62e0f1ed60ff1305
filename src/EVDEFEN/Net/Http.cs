using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using EVDEFEN.Model;
using UnhandledHttpException = SyleRex.TG.Core.Exceptions.UnhandledHttpException;

namespace EVDEFEN.Net {
	/// <summary>
	/// Sends one JSON request to a service. An answer with a code other than OK becomes a
	/// HandledHttpException; no answer, or an HTTP error status, an UnhandledHttpException around
	/// the WebException. The async form runs on a pool thread and reports through the callback, as
	/// does an exception thrown by the success handler.
	/// </summary>
	public class Http {
		public enum Method {
			GET,
			POST,
			PUT,
			DELETE,
			PATCH
		}

		public TGResponse<T> InvokeSync<T>(Method method, string url, Dictionary<string, string> headers, object data) {
			var parameters = ProtocolPolicy.Instance.onRequest(new RequestParameters(method, url, headers));
			var request = (HttpWebRequest)WebRequest.Create(parameters.url);
			request.Method = parameters.method.ToString();
			request.Timeout = 60000;
			foreach (var header in parameters.headers) {
				request.Headers[header.Key] = header.Value;
			}

			HttpResponse<T> response;
			try {
				// GET carries no body even when data is given.
				if (data != null && method != Method.GET) {
					var body = Encoding.UTF8.GetBytes(ProtocolPolicy.Instance.Json().Serialize(data));
					request.ContentType = "application/json";
					using (var stream = request.GetRequestStream()) {
						stream.Write(body, 0, body.Length);
					}
				}
				using (var webResponse = (HttpWebResponse)request.GetResponse())
				using (var reader = new StreamReader(webResponse.GetResponseStream(), Encoding.UTF8)) {
					var text = reader.ReadToEnd();
					if (string.IsNullOrEmpty(text)) {
						throw new UnhandledHttpException("Empty response");
					}
					response = new HttpResponse<T>(ProtocolPolicy.Instance.Json().Deserialize<HttpResponse<T>.Envelope>(text), webResponse.Headers);
				}
			} catch (WebException e) {
				throw new UnhandledHttpException(e.Message, e);
			}

			response = ProtocolPolicy.Instance.OnResponse(response);
			if (response.content.code != ExceptionCode.OK) {
				throw new HandledHttpException(response.content.code, response.content.meta);
			}
			return ProtocolPolicy.Instance.ConvertResponse(response);
		}

		public void InvokeAsync<T>(Method method, string url, Dictionary<string, string> headers, object data, AsyncCallback<T> callback) {
			ThreadPool.QueueUserWorkItem(_ => {
				try {
					var response = InvokeSync<T>(method, url, headers, data);
					try {
						if (callback != null && callback.ResponseHandler != null) {
							callback.ResponseHandler(response);
						}
					} catch (Exception e) {
						throw new UnhandledHttpException("Unexpected exception occurred while handling response", e);
					}
				} catch (Exception e) {
					ProtocolPolicy.Instance.OnException(e);
					if (callback != null && callback.ErrorHandler != null) {
						callback.ErrorHandler(e);
					}
				}
			});
		}
	}
}
