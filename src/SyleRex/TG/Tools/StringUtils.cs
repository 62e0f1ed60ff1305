/*
 * Adds string helpers for hex decoding, UTF-8 encoding, JSON path cleanup and random code
 * generation.
 */
using System;
using Random = System.Random;
using System.Linq;

namespace SyleRex.TG.Tools {
	
	/// <summary>
	/// Класс расширений для строк.
	/// </summary>
	public static class StringUtils {
		static Random random = new Random();

		public static byte[] HexStringToByteArray(this String hex) {
			if (hex.Length % 2 == 1) {
				throw new Exception( "The binary key cannot have an odd number of digits" );
			}

			// Each output byte comes from two hex digits: "3F" gives (3 << 4) + 15 = 63.
			var arr = new byte[hex.Length >> 1];

			for (int i = 0; i < hex.Length >> 1; ++i)
				arr[i] = (byte)((StringUtils.GetHexVal(hex[i << 1]) << 4) + (StringUtils.GetHexVal(hex[(i << 1) + 1])));

			return arr;
		}

		public static string GetValidJsonDataPath(this String path)
		{
			// Replacements run in order: "a.['b'].c" becomes "a['b'].c", then "ab'].c", then
			// "ab.c".
			return path.Replace(".[", "[").Replace("['", string.Empty).Replace("']", string.Empty);
		}

		public static int GetHexVal(char hex) {
			var val = (int)hex;
			// Codes below 58 subtract 48 and the rest subtract 55, so '7' (55) gives 7 and 'A'
			// (65) gives 10.
			return val - (val < 58 ? 48 : 55);
		}
		
		public static byte[] GetBytes(this string s)
		{
			return System.Text.Encoding.UTF8.GetBytes(s);
		}


		/// <summary>
		/// Возвращает строку, длиной за length, состоящую из заглавных букв английского алфавита и цифр
		/// </summary>
		/// <returns>The string.</returns>
		/// <param name="length">Length.</param>
		public static string Random(int length)
		{
			// Each character is picked on its own from the 36 symbols by the shared random; length
			// 0 yields an empty string.
			return new string(Enumerable.Repeat("ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789", length)
				.Select(s => s[random.Next(s.Length)]).ToArray());
		}

	}
}
