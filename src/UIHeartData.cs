/*
 * Holds one friend row's state for the heart lists: the friend, whether it is checked, and whether
 * sending or requesting is still allowed.
 */
using UnityEngine;
using BPProtocol;

public class UIHeartData
{

    public FriendInfo FriendInfo;

    public bool IsToogleOn;

    public bool IsSendAble = true;

	public bool isReqeustAble = true;

    public bool IsRequest;

	public bool isInviteFriend;

	public UIHeartData ( FriendInfo fInfo , bool isRequest = true , bool isInviateFriend = false , bool isCheck = false )
	{
		this.FriendInfo = fInfo;

		this.IsToogleOn = isCheck;

		this.IsRequest = isRequest;
		this.isInviteFriend = isInviateFriend;

		this.isReqeustAble = true;

		// Only plain send rows check LifeSendInfo; a friend already listed there starts
		// unsendable, while request and invite rows stay sendable.
		if ( this.IsRequest == false && this.isInviteFriend == false )
		{
			this.IsSendAble = ClientDataManager.Instance.LifeSendInfo.LifeSendFriendInfos.Find ( x => x.UID == fInfo.UID ) == null;
		}
	}
}
