using System;
using System.IO;
using System.Reflection;
using ProtoBuf;
using ProtoBuf.Meta;

namespace BPProtocol.Utility
{
	/// <summary>
	/// Base64 with the URL-safe alphabet ('-' and '_') and no padding, so packets travel in form
	/// fields and response bodies unchanged.
	/// </summary>
	public static class HttpBinaryEncodingUtility
	{
		public static string ToBase64UrlString(byte[] data)
		{
			return Convert.ToBase64String(data).TrimEnd('=').Replace('+', '-').Replace('/', '_');
		}

		public static byte[] FromBase64UrlString(string text)
		{
			string base64 = text.Replace('-', '+').Replace('_', '/');
			switch (base64.Length % 4)
			{
			case 2: base64 += "=="; break;
			case 3: base64 += "="; break;
			}
			return Convert.FromBase64String(base64);
		}
	}

	/// <summary>
	/// Protobuf encoding of the protocol's contracts, through the model set by SetSerializer (the
	/// runtime model until then).
	/// </summary>
	public static class ProtobufUtility
	{
		private static TypeModel m_serializer = RuntimeTypeModel.Default;

		public static void SetSerializer(TypeModel serializer)
		{
			m_serializer = serializer;
		}

		public static byte[] Serialize(object obj)
		{
			using (MemoryStream stream = new MemoryStream())
			{
				m_serializer.Serialize(stream, obj);
				return stream.ToArray();
			}
		}

		public static T Deserialize<T>(byte[] data)
		{
			using (MemoryStream stream = new MemoryStream(data))
			{
				return (T)m_serializer.Deserialize(stream, null, typeof(T));
			}
		}
	}

	/// <summary>
	/// The type model that knows every contract of this library up front, so nothing is discovered
	/// while a packet is being read. Built once from the [ProtoContract] types of this assembly.
	/// </summary>
	public sealed class PrecompiledSerializer : TypeModel
	{
		private static readonly RuntimeTypeModel m_model = createModel();

		private static readonly MethodInfo m_getKey = typeof(RuntimeTypeModel).GetMethod("GetKeyImpl", BindingFlags.Instance | BindingFlags.NonPublic, null, new Type[] { typeof(Type) }, null);
		private static readonly MethodInfo m_serialize = typeof(RuntimeTypeModel).GetMethod("Serialize", BindingFlags.Instance | BindingFlags.NonPublic, null, new Type[] { typeof(int), typeof(object), typeof(ProtoWriter) }, null);
		private static readonly MethodInfo m_deserialize = typeof(RuntimeTypeModel).GetMethod("Deserialize", BindingFlags.Instance | BindingFlags.NonPublic, null, new Type[] { typeof(int), typeof(object), typeof(ProtoReader) }, null);

		private static RuntimeTypeModel createModel()
		{
			RuntimeTypeModel model = TypeModel.Create();
			foreach (Type type in typeof(PrecompiledSerializer).Assembly.GetTypes())
			{
				if (type.IsDefined(typeof(ProtoContractAttribute), false))
					model.Add(type, true);
			}
			model.CompileInPlace();
			return model;
		}

		protected override int GetKeyImpl(Type type)
		{
			return (int)m_getKey.Invoke(m_model, new object[] { type });
		}

		protected override void Serialize(int key, object value, ProtoWriter dest)
		{
			m_serialize.Invoke(m_model, new object[] { key, value, dest });
		}

		protected override object Deserialize(int key, object value, ProtoReader source)
		{
			return m_deserialize.Invoke(m_model, new object[] { key, value, source });
		}
	}
}
