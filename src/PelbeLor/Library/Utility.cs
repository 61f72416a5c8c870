using System;

namespace PelbeLor.Library
{
	/// <summary>
	/// Conversions for values kept as text (PlayerPrefs holds only strings and numbers).
	/// </summary>
	public static class Utility
	{
		public static string BytesToBase64String(byte[] bytes)
		{
			return Convert.ToBase64String(bytes);
		}

		/// <summary>
		/// An empty string gives an empty array.
		/// </summary>
		public static byte[] Base64StringToBytes(string base64String)
		{
			return Convert.FromBase64String(base64String);
		}
	}
}
