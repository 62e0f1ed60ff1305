using System;
using System.Security.Cryptography;
using System.Text;

namespace SyleRex.TG.Tools
{
	/// <summary>
	/// Request signature: HMAC-SHA256 keyed with the identity's signature key over the request
	/// JSON followed by the salt, as lower-case hex.
	/// </summary>
	public static class Signature
	{
		public static string computeSignature(string text, string salt, string key)
		{
			using (var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(key)))
			{
				return Convert.ToHexString(hmac.ComputeHash(Encoding.UTF8.GetBytes(text + salt))).ToLowerInvariant();
			}
		}
	}
}
