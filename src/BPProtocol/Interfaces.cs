using System.Collections;

namespace BPProtocol
{
	/// <summary>
	/// Anything that turns itself into protobuf bytes.
	/// </summary>
	public interface IEncodable
	{
		byte[] Encode();
	}

	/// <summary>
	/// A packet the client posts: DataFileds names the form field that carries it.
	/// </summary>
	public interface IClientToServerPacket
	{
		string DataFileds { get; }
	}

	/// <summary>
	/// A packet the server answers with.
	/// </summary>
	public interface IPacket
	{
	}

	/// <summary>
	/// A request or result message; a request and its result share one MessageType.
	/// </summary>
	public interface IMessage
	{
		MessageType MessageType { get; }
	}

	/// <summary>
	/// One request in the client's send queue: DoJob posts it (a coroutine), Process hands the
	/// outcome to its callbacks.
	/// </summary>
	public interface INetworkJob
	{
		IEnumerator DoJob();

		void Process();
	}
}
