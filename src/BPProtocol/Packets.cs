using System.Collections.Generic;
using ProtoBuf;
using BPProtocol.Utility;
using BPProtocol.ServiceModel.DataContract;

namespace BPProtocol
{
	/// <summary>
	/// Base of every request and result message: the message encodes itself as protobuf.
	/// </summary>
	public abstract class MessageBase : IEncodable, IMessage
	{
		public abstract MessageType MessageType { get; }

		public byte[] Encode()
		{
			return ProtobufUtility.Serialize(this);
		}
	}

	/// <summary>
	/// A message with its type, as it travels inside a request or result packet.
	/// </summary>
	[ProtoContract]
	public class MessagePacket
	{
		[ProtoMember(1)] public MessageType MessageType;
		[ProtoMember(2)] public byte[] Payload;

		public static MessagePacket PackMessage<T>(T message) where T : IEncodable, IMessage
		{
			return new MessagePacket
			{
				MessageType = message.MessageType,
				Payload = message.Encode()
			};
		}
	}

	/// <summary>
	/// What a request is signed with: the type of the authentication and its encoded payload
	/// (an AuthenticationSessionInfo for AuthenticaionType.Session).
	/// </summary>
	[ProtoContract]
	public class AuthenticationInfo
	{
		[ProtoMember(1)] public AuthenticaionType AuthType;
		[ProtoMember(2)] public byte[] Payload;
	}

	/// <summary>
	/// The session a login opened. RequestNum counts the requests sent in this session.
	/// </summary>
	[ProtoContract]
	public class AuthenticationSessionInfo : IEncodable
	{
		[ProtoMember(1)] public string UID;
		[ProtoMember(2)] public string SessionKey;
		[ProtoMember(3)] public int RequestNum;

		public byte[] Encode()
		{
			return ProtobufUtility.Serialize(this);
		}
	}

	/// <summary>
	/// Everything the client posts: the signed message plus the device it comes from. It travels as
	/// base64url protobuf in the form field named by DataFileds.
	/// </summary>
	[ProtoContract]
	public class RequestPacket : IEncodable, IClientToServerPacket, IPacket
	{
		public const string kDataFields = "data";

		[ProtoMember(1)] public AuthenticationInfo AuthInfo;
		[ProtoMember(2)] public MessagePacket RequestMessage;
		[ProtoMember(3)] public string DeviceID;
		[ProtoMember(4)] public string Region;
		[ProtoMember(5)] public string Version;
		[ProtoMember(6)] public DevicePlatformType Platform;

		public string DataFileds { get { return kDataFields; } }

		public byte[] Encode()
		{
			return ProtobufUtility.Serialize(this);
		}
	}

	/// <summary>
	/// Mission and achievement progress the server reports along with any result.
	/// </summary>
	[ProtoContract]
	public class UpdateInfo
	{
		[ProtoMember(1)] public List<MissionInfo> MissionList = new List<MissionInfo>();
		[ProtoMember(2)] public List<AchievementInfo> AchivementList = new List<AchievementInfo>();
	}

	/// <summary>
	/// The server's answer: the result code, progress updates and the result message. The body of
	/// the HTTP response is this packet as base64url protobuf.
	/// </summary>
	[ProtoContract]
	public class ResultPacket : IEncodable, IPacket
	{
		[ProtoMember(1)] public RequestErrorType ErrorType;
		[ProtoMember(2)] public UpdateInfo UpdateInfo;
		[ProtoMember(3)] public MessagePacket ResultMessage;

		public byte[] Encode()
		{
			return ProtobufUtility.Serialize(this);
		}
	}
}
