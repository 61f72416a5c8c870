using System;
using System.Collections.Generic;
using ProtoBuf;
using BPProtocol.Utility;

namespace BPProtocol
{
	#region Account
	/// <summary>
	/// The account platform of a request; Payload is the platform's encoded credentials (a
	/// FacebookInfo for kFacebook, none for a guest).
	/// </summary>
	[ProtoContract]
	public class PlatformInfo
	{
		[ProtoMember(1)] public PlatformType PlatformType;
		[ProtoMember(2)] public byte[] Payload;
	}

	[ProtoContract]
	public class FacebookInfo : IEncodable
	{
		[ProtoMember(1)] public string FBID;
		[ProtoMember(2)] public string AccessToken;

		public byte[] Encode()
		{
			return ProtobufUtility.Serialize(this);
		}
	}
	#endregion

	#region Player state
	/// <summary>
	/// A value that refills over time, such as lives.
	/// </summary>
	[ProtoContract]
	public class RefreshableInfo
	{
		[ProtoMember(1)] public int Value;
		[ProtoMember(2)] public DateTime LastRefreshTime;

		/// <summary>
		/// Adds refreshAmount for every whole refreshSeconds passed since LastRefreshTime, up to
		/// maxValue, and moves LastRefreshTime on by the periods counted. A value already at or above
		/// maxValue is left as it is.
		/// </summary>
		public void Refresh(int refreshAmount, int refreshSeconds, int maxValue)
		{
			if (Value >= maxValue)
				return;

			long periods = (long)((DateTime.UtcNow - LastRefreshTime).TotalSeconds / refreshSeconds);
			if (periods <= 0)
				return;

			Value = (int)Math.Min(maxValue, Value + periods * refreshAmount);
			LastRefreshTime = LastRefreshTime.AddSeconds(periods * refreshSeconds);
		}
	}

	/// <summary>
	/// A number the client caches between logins, such as the star total.
	/// </summary>
	[ProtoContract]
	public class VersionCacheInfo
	{
		[ProtoMember(1)] public int Value;
	}

	[ProtoContract]
	public class ItemInfo
	{
		[ProtoMember(1)] public int ItemID;
		[ProtoMember(2)] public int Count;
	}

	[ProtoContract]
	public class CharacterInfo
	{
		[ProtoMember(1)] public int DataID;
		[ProtoMember(2)] public string UID;
	}

	/// <summary>
	/// An owned decoration; Index is its place in the room (row * 20 + column), -1 when not placed.
	/// </summary>
	[ProtoContract]
	public class DecoInfo
	{
		[ProtoMember(1)] public int DecoID;
		[ProtoMember(2)] public int Index;
	}

	[ProtoContract]
	public class StageClearInfo
	{
		[ProtoMember(1)] public PlayType PlayType;
		[ProtoMember(2)] public int Stage;
		[ProtoMember(3)] public int Score;
		[ProtoMember(4)] public int ReceivedRewardTier;
	}

	/// <summary>
	/// What the mission counters saw in one stage play, sent with the stage clear.
	/// </summary>
	[ProtoContract]
	public class PlayLogInfo
	{
		[ProtoMember(1)] public int BrokenBlocks;
		[ProtoMember(2)] public int ClearLevelLastTouch;
		[ProtoMember(3)] public int ClearLevelTouchNumber;
		[ProtoMember(4)] public int CreatedPowerBlocks;
		[ProtoMember(5)] public int BrokenBlocksOneTouch;
		[ProtoMember(6)] public int UseSkills;
	}
	#endregion

	#region Rewards
	/// <summary>
	/// One reward as a table row names it: its kind, the id within the kind and the amount.
	/// </summary>
	[ProtoContract]
	public class RewardInfo
	{
		[ProtoMember(1)] public RewardType RewardType;
		[ProtoMember(2)] public int TypeID;
		[ProtoMember(3)] public int Amount;
	}

	/// <summary>
	/// What a reward added to the account; UnlimitedLife is in hours.
	/// </summary>
	[ProtoContract]
	public class RewardResultInfo
	{
		[ProtoMember(1)] public int Gold;
		[ProtoMember(2)] public int Cash;
		[ProtoMember(3)] public int Life;
		[ProtoMember(4)] public int UnlimitedLife;
		[ProtoMember(5)] public List<CharacterInfo> CharacterInfos = new List<CharacterInfo>();
		[ProtoMember(6)] public List<ItemInfo> ItemInfos = new List<ItemInfo>();
		[ProtoMember(7)] public List<DecoInfo> DecoInfos = new List<DecoInfo>();
	}

	/// <summary>
	/// A mail: Title and Description are shown as TitleType and DescriptionType say.
	/// </summary>
	[ProtoContract]
	public class PostInfo
	{
		[ProtoMember(1)] public string UID;
		[ProtoMember(2)] public PostType PostType;
		[ProtoMember(3)] public StringType TitleType;
		[ProtoMember(4)] public string Title;
		[ProtoMember(5)] public StringType DescriptionType;
		[ProtoMember(6)] public string Description;
		[ProtoMember(7)] public RewardInfo Reward;
		[ProtoMember(8)] public DateTime ExpiredTime;
	}
	#endregion

	#region Friends
	/// <summary>
	/// A friend (or an NPC, UID "NPC") as the map, ranking and home screens show it.
	/// CurrentCharacter is the UID of one of CharacterInfos.
	/// </summary>
	[ProtoContract]
	public class FriendInfo
	{
		[ProtoMember(1)] public string UID;
		[ProtoMember(2)] public string PlatformUID;
		[ProtoMember(3)] public int LastClearStage;
		[ProtoMember(4)] public int StarScore;
		[ProtoMember(5)] public string CurrentCharacter;
		[ProtoMember(6)] public List<CharacterInfo> CharacterInfos = new List<CharacterInfo>();
		[ProtoMember(7)] public List<DecoInfo> DecoInfos = new List<DecoInfo>();
	}

	/// <summary>
	/// A friend as the client caches it, with the time it was cached.
	/// </summary>
	[ProtoContract]
	public class FriendCachingInfo : IEncodable
	{
		[ProtoMember(1)] public FriendInfo FriendInfo;
		[ProtoMember(2)] public DateTime CachingTime;

		public byte[] Encode()
		{
			return ProtobufUtility.Serialize(this);
		}
	}

	[ProtoContract]
	public class FriendsCacheInfo
	{
	}

	[ProtoContract]
	public class ScoreInfo
	{
		[ProtoMember(1)] public string UID;
		[ProtoMember(2)] public int Score;
	}

	[ProtoContract]
	public class LifeSendFriendInfo
	{
		[ProtoMember(1)] public string UID;
		[ProtoMember(2)] public int SendCount;
	}

	/// <summary>
	/// Lives sent to friends since the last daily reset.
	/// </summary>
	[ProtoContract]
	public class LifeSendInfo
	{
		[ProtoMember(1)] public DateTime LastSendTime;
		[ProtoMember(2)] public int SendCount;
		[ProtoMember(3)] public List<LifeSendFriendInfo> LifeSendFriendInfos = new List<LifeSendFriendInfo>();
	}
	#endregion
}

namespace BPProtocol.ServiceModel.DataContract
{
	[ProtoContract]
	public class MissionInfo
	{
		[ProtoMember(1)] public int MissionID;
		[ProtoMember(2)] public int Count;
		[ProtoMember(3)] public bool IsClear;
	}

	[ProtoContract]
	public class AchievementInfo
	{
		[ProtoMember(1)] public int AchievementID;
		[ProtoMember(2)] public int Count;
		[ProtoMember(3)] public bool IsClear;
	}

	/// <summary>
	/// The character ids ever gained and the collections whose reward was taken.
	/// </summary>
	[ProtoContract]
	public class CharacterCollectionInfo
	{
		[ProtoMember(1)] public List<int> CharacterList = new List<int>();
		[ProtoMember(2)] public List<int> CompletedCollectionList = new List<int>();
	}

	/// <summary>
	/// A bonus stage's reward for one star tier reached.
	/// </summary>
	[ProtoContract]
	public class StageClearRewardInfo
	{
		[ProtoMember(1)] public RewardResultInfo RewardResult;
	}
}
