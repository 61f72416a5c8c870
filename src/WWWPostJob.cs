/*
 * Posts the base64url request as a single form field using Unity's WWW class. It then polls each
 * frame until the download finishes or NetworkConfig.TimeOut has passed.
 */
using System.Collections;

using UnityEngine;

using BPProtocol;
using BPProtocol.Utility;

public class WWWPostJob<T, U> : NetworkJob<T, U> 
		where T : IEncodable, IClientToServerPacket
		where U : class, IPacket, new() {

	public WWWPostJob(string url, T requestPacket, System.Action<U> OnSuccessed, System.Action<string> OnFailed, bool isDirectProcess = false)  
	: base(url, requestPacket, OnSuccessed, OnFailed, isDirectProcess) {

	}

	protected override IEnumerator post (string url, string dataFields, string postData) {
		WWWForm form = new WWWForm();
		form.AddField(dataFields, postData);
		
		WWW www = new WWW(url, form); 

		float timer = 0f;
		float timeOut = (float)NetworkConfig.TimeOut.TotalSeconds;

		bool isTimeout = false;
		while(!www.isDone) {
			if(timer > timeOut) {
				isTimeout = true;
				break;
			}

			// Dividing by timeScale when it is 1 or more counts real time: at timeScale 2, a 0.016
			// s frame reports deltaTime 0.032, and 0.032 / 2 adds 0.016. Below 1, the divisor is
			// 1.
			timer += (Time.deltaTime / Mathf.Clamp(Time.timeScale, 1.0f, Time.timeScale));
			yield return null;
		}

		if(isTimeout)
			onPostFailed("timeout");
		else {
			if(www.error == null) 
				onPostSuccessed (www.text);
			else
				onPostFailed (www.error);
		}
	}
}
