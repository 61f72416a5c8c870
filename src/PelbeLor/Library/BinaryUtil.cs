using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace PelbeLor.Library
{
	/// <summary>
	/// Serializes a value to bytes and back with the BinaryFormatter.
	/// </summary>
	public static class BinaryUtil<T>
	{
		public static byte[] Serialize(T value)
		{
			using (MemoryStream stream = new MemoryStream())
			{
				new BinaryFormatter().Serialize(stream, value);
				return stream.ToArray();
			}
		}

		/// <summary>
		/// Bytes that don't hold a T (empty or damaged data) give default(T), which callers take
		/// as "nothing stored".
		/// </summary>
		public static T Deserialize(byte[] bytes)
		{
			try
			{
				using (MemoryStream stream = new MemoryStream(bytes))
				{
					return (T)new BinaryFormatter().Deserialize(stream);
				}
			}
			catch (Exception)
			{
				return default(T);
			}
		}
	}
}
