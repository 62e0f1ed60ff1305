using System;
using System.Security.Cryptography;
using System.Text;

namespace SyleRex.TG.Tools
{
	/// <summary>
	/// AES-CBC for the client's state files (.tg). The AES key is the SHA-256 of the policy's key
	/// joined with the file key the caller gives, so each file key yields its own cipher; the IV is
	/// the policy's. Text comes out as Base64.
	/// </summary>
	public class Cryptography
	{
		readonly string baseKey;
		readonly byte[] iv;

		public Cryptography(string key, string iv)
		{
			baseKey = key;
			this.iv = Encoding.UTF8.GetBytes(iv);
		}

		public string Encrypt(string text, string key)
		{
			return Convert.ToBase64String(EncryptBytes(Encoding.UTF8.GetBytes(text), key));
		}

		public string Decrypt(string text, string key)
		{
			return Encoding.UTF8.GetString(DecryptBytes(Convert.FromBase64String(text), key));
		}

		public byte[] EncryptBytes(byte[] data, string key)
		{
			using (var aes = Create(key))
			{
				return aes.EncryptCbc(data, iv);
			}
		}

		public byte[] DecryptBytes(byte[] data, string key)
		{
			using (var aes = Create(key))
			{
				return aes.DecryptCbc(data, iv);
			}
		}

		Aes Create(string key)
		{
			var aes = Aes.Create();
			aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(baseKey + key));
			return aes;
		}
	}
}
