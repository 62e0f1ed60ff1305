using System;
using System.Text;
using Newtonsoft.Json.Linq;
using SyleRex.TG.Core.Exceptions;

namespace SyleRex.TG.Tools.JWT
{
	/// <summary>
	/// Reads the tokens the identity service issues (header.payload.signature, Base64Url). The
	/// client holds no server secret, so it checks the form and the expiry ("exp", Unix seconds).
	/// </summary>
	public static class JsonWebToken
	{
		public static string Decode(string token)
		{
			var parts = token.Split('.');
			if (parts.Length != 3) {
				throw new InvalidJwtException("Token must consist of 3 parts");
			}
			string payload = parts[1].Replace('-', '+').Replace('_', '/');
			payload = payload.PadRight(payload.Length + (4 - payload.Length % 4) % 4, '=');
			return Encoding.UTF8.GetString(Convert.FromBase64String(payload));
		}

		public static void ValidateJwt(string token)
		{
			var exp = JObject.Parse(Decode(token))["exp"];
			if (exp == null || DateTimeOffset.FromUnixTimeSeconds((long)exp) <= DateTimeOffset.UtcNow) {
				throw new InvalidJwtException("Token has expired");
			}
		}
	}
}
