/*
 * Base class for one HTTP round trip. DoJob packs the request packet as base64url text and hands
 * it to the subclass's post coroutine, which reports back through onPostSuccessed or onPostFailed.
 * The outcome is stored, and Process later invokes the matching callback. That happens at once
 * when isDirectProcess is set, or otherwise whenever the owner calls Process.
 */
using System.Collections;

using BPProtocol;
using BPProtocol.Utility;

public abstract class NetworkJob<T, U> : INetworkJob 
		where T : IEncodable, IClientToServerPacket
		where U : class, IPacket, new() {
	private System.Action<U> m_onSuccessed;
	private System.Action<string> m_onFailed;

	public NetworkJob(string url, T requestPacket, System.Action<U> OnSuccessed, System.Action<string> OnFailed, bool isDirectProcess = false) {
		m_url = url;
		m_requestPacket = requestPacket;

		m_onSuccessed = OnSuccessed;
		m_onFailed = OnFailed;

		m_isDirectProcess = isDirectProcess;
	}

	#region INetworkJob implementation

	public IEnumerator DoJob ()	{
		//pack to base64url
		string dataFields = m_requestPacket.DataFileds;
		string postData = HttpBinaryEncodingUtility.ToBase64UrlString(m_requestPacket.Encode());

		return post(m_url, dataFields, postData);
	}

	protected abstract IEnumerator post(string url, string dataFields, string postData);

	protected void onPostSuccessed(string response) {
		// The response body must be base64url text holding a protobuf-encoded U.
		byte[] data = HttpBinaryEncodingUtility.FromBase64UrlString(response);
		m_resultPacket = ProtobufUtility.Deserialize<U>(data);
		m_isSuccessed = true;

		if (m_isDirectProcess)
			Process();
	}

	protected void onPostFailed(string error) {
		m_error = error;
		m_isSuccessed = false;

		if(m_isDirectProcess)
			Process();
	}

	public void Process ()
	{
		if(m_isSuccessed)
			m_onSuccessed(m_resultPacket);
		else
			m_onFailed(m_error);
	}

	private T m_requestPacket;
	private U m_resultPacket;

	private string m_url;

	private bool m_isSuccessed;
	private bool m_isDirectProcess;
	private string m_error;

	#endregion
}
