using EVDEFEN.Model;

namespace EVDEFEN.Net {
	/// <summary>
	/// The data of a successful answer, with the token the server sent in the X-Jwt header
	/// ("&lt;scheme&gt; &lt;token&gt;") and the identity read from that token.
	/// </summary>
	public class TGResponse<T> {
		public readonly T content;
		public readonly HttpResponse<T> httpResponse;
		public readonly string jwt;
		public readonly TokenIdentity tokenIdentity;

		public TGResponse(HttpResponse<T> httpResponse, string jwtHeaderName) {
			this.httpResponse = httpResponse;
			content = httpResponse.content.data;
			var header = httpResponse.headers[jwtHeaderName];
			if (header != null) {
				jwt = header.Substring(header.IndexOf(' ') + 1);
				tokenIdentity = ProtocolPolicy.Instance.ReadJwt<TokenIdentity>(jwt);
			}
		}
	}
}
