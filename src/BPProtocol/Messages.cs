/*
 * Defines the protobuf-net classes that the client and server exchange, with one request class and
 * one result class per action, grouped by feature. A request and its result override MessageType
 * with the same value. That property has no ProtoMember, so it is not among the serialised fields.
 * Only the ProtoMember numbers identify fields on the wire, so a number may not be reused or
 * changed once peers depend on it, while field names can differ freely. Classes with no members
 * travel as their type alone, as a bare request or an acknowledgement.
 */
using System;
using System.Collections.Generic;
using ProtoBuf;
using BPProtocol.ServiceModel.DataContract;

namespace BPProtocol
{
	#region User
	/// <summary>
	/// Tags 1 to 6 have the same types and order as in UserLoginRequestMessage, though the account
	/// field here is named Id rather than ID; only the numbers matter on the wire.
	/// </summary>
	[ProtoContract]
	public class UserJoinRequestMessage : MessageBase
	{
		[ProtoMember(1)] public string Id;
		[ProtoMember(2)] public string Password;
		[ProtoMember(3)] public string DeviceID;
		[ProtoMember(4)] public string Region;
		[ProtoMember(5)] public string Version;
		[ProtoMember(6)] public DevicePlatformType Platform;

		public override MessageType MessageType { get { return MessageType.UserJoin; } }
	}

	/// <summary>
	/// No fields: getting this result for MessageType.UserJoin is the whole answer, and none of the
	/// new account's state comes with it; that state arrives in UserLoginResultMessage.
	/// </summary>
	[ProtoContract]
	public class UserJoinResultMessage : MessageBase
	{
		public override MessageType MessageType { get { return MessageType.UserJoin; } }
	}

	[ProtoContract]
	public class UserLoginRequestMessage : MessageBase
	{
		[ProtoMember(1)] public string ID;
		[ProtoMember(2)] public string Password;
		[ProtoMember(3)] public string DeviceID;
		[ProtoMember(4)] public string Region;
		[ProtoMember(5)] public string Version;
		[ProtoMember(6)] public DevicePlatformType Platform;
		/// <summary>
		/// A reference member: when it is left null, protobuf-net writes nothing for it and the
		/// receiver gets null, so readers must check it.
		/// </summary>
		[ProtoMember(7)] public PlatformInfo PlatformInfo;
		/// <summary>
		/// Starts as an empty list so callers can Add without a null check. protobuf-net writes
		/// nothing for an empty list, and because it runs field initialisers when it builds the
		/// receiving object, the receiver also sees an empty list rather than null. Every
		/// initialised list field below behaves the same way.
		/// </summary>
		[ProtoMember(8)] public List<ItemInfo> ItemUse = new List<ItemInfo>();

		public override MessageType MessageType { get { return MessageType.UserLogin; } }
	}

	/// <summary>
	/// The whole player state the client starts from.
	/// </summary>
	[ProtoContract]
	public class UserLoginResultMessage : MessageBase
	{
		/// <summary>
		/// The server-side identifier of the account, separate from the ID the user logs in with.
		/// </summary>
		[ProtoMember(1)] public string UID;
		/// <summary>
		/// Kept by the client and sent back as LastSessionKey in UserReloginRequestMessage.
		/// </summary>
		[ProtoMember(2)] public string SessionKey;
		[ProtoMember(3)] public PlatformType Platform;
		[ProtoMember(4)] public int LastClearStage;
		[ProtoMember(5)] public List<StageClearInfo> StageClearInfos = new List<StageClearInfo>();
		[ProtoMember(6)] public VersionCacheInfo StarScore;
		[ProtoMember(7)] public int Gold;
		[ProtoMember(8)] public int Cash;
		[ProtoMember(9)] public RefreshableInfo LifeInfo;
		[ProtoMember(10)] public DateTime UnlimitedLife;
		[ProtoMember(11)] public LifeSendInfo LifeSendInfo;
		[ProtoMember(12)] public List<ItemInfo> ItemInfos = new List<ItemInfo>();
		[ProtoMember(13)] public List<DecoInfo> DecoList = new List<DecoInfo>();
		[ProtoMember(14)] public List<CharacterInfo> CharacterInfos = new List<CharacterInfo>();
		[ProtoMember(15)] public string CurrentCharacter;
		[ProtoMember(16)] public CharacterCollectionInfo CharacterCollectionInfo;
		[ProtoMember(17)] public FriendsCacheInfo FriendsCacheInfo;
		[ProtoMember(18)] public DateTime ShareLastCheck;
		[ProtoMember(19)] public int ShareCount;
		[ProtoMember(20)] public DateTime LastDailyRewardClaimTime;
		[ProtoMember(21)] public DateTime DailyRewardExpireTime;
		[ProtoMember(22)] public List<RewardInfo> DailyRewardList = new List<RewardInfo>();
		[ProtoMember(23)] public DateTime MissionExpireTime;
		[ProtoMember(24)] public List<MissionInfo> MissionList = new List<MissionInfo>();
		/// <summary>
		/// Tags 1 to 25 are all taken, so a new field in this message needs tag 26 or above;
		/// renumbering existing fields would make older peers misread them.
		/// </summary>
		[ProtoMember(25)] public List<AchievementInfo> AchievementList = new List<AchievementInfo>();

		public override MessageType MessageType { get { return MessageType.UserLogin; } }
	}

	/// <summary>
	/// A new session for the stored account after the old session key was refused.
	/// </summary>
	[ProtoContract]
	public class UserReloginRequestMessage : MessageBase
	{
		[ProtoMember(1)] public string ID;
		[ProtoMember(2)] public string Password;
		/// <summary>
		/// The SessionKey the client holds from its last login or relogin result.
		/// </summary>
		[ProtoMember(3)] public string LastSessionKey;

		public override MessageType MessageType { get { return MessageType.RequestSpecialNotification; } }
	}

	[ProtoContract]
	public class UserReloginResultMessage : MessageBase
	{
		/// <summary>
		/// Only the new key is returned; none of the state in UserLoginResultMessage is resent, so
		/// the client keeps what it already has.
		/// </summary>
		[ProtoMember(1)] public string SessionKey;

		public override MessageType MessageType { get { return MessageType.RequestSpecialNotification; } }
	}
	#endregion

	#region Platform
	[ProtoContract]
	public class PlatformJoinRequestMessage : MessageBase
	{
		[ProtoMember(1)] public PlatformInfo PlatformInfo;
		/// <summary>
		/// protobuf-net skips value-type members that hold their default, so the receiver cannot
		/// tell an explicit false here from an absent field; the same holds for the int and enum
		/// members elsewhere in this file.
		/// </summary>
		[ProtoMember(2)] public bool IsOverwrite;

		public override MessageType MessageType { get { return MessageType.PlatformJoin; } }
	}

	[ProtoContract]
	public class PlatformLoadAccountRequestMessage : MessageBase
	{
		[ProtoMember(1)] public PlatformInfo PlatformInfo;

		public override MessageType MessageType { get { return MessageType.PlatformLoadAccount; } }
	}

	/// <summary>
	/// Returns exactly the ID and Password that UserLoginRequestMessage takes, so the client can
	/// log in to the account found through PlatformInfo.
	/// </summary>
	[ProtoContract]
	public class PlatformLoadAccountResultMessage : MessageBase
	{
		[ProtoMember(1)] public string ID;
		[ProtoMember(2)] public string Password;

		public override MessageType MessageType { get { return MessageType.PlatformLoadAccount; } }
	}

	[ProtoContract]
	public class PlatformFriendInfoRequestMessage : MessageBase
	{
		[ProtoMember(1)] public PlatformInfo PlatformInfo;
		[ProtoMember(2)] public List<string> FriendList = new List<string>();

		public override MessageType MessageType { get { return MessageType.PlatformFriendInfo; } }
	}

	[ProtoContract]
	public class PlatformFriendInfoResultMessage : MessageBase
	{
		[ProtoMember(1)] public List<FriendInfo> FriendInfos = new List<FriendInfo>();

		public override MessageType MessageType { get { return MessageType.PlatformFriendInfo; } }
	}

	[ProtoContract]
	public class PlatformSendLifeRequestMessage : MessageBase
	{
		[ProtoMember(1)] public PlatformInfo PlatformInfo;
		[ProtoMember(2)] public List<string> FriendList = new List<string>();

		public override MessageType MessageType { get { return MessageType.PlatformSendLife; } }
	}

	/// <summary>
	/// No fields: success is shown only by the arrival of this result.
	/// </summary>
	[ProtoContract]
	public class PlatformSendLifeResultMessage : MessageBase
	{
		public override MessageType MessageType { get { return MessageType.PlatformSendLife; } }
	}
	#endregion

	#region Stage
	/// <summary>
	/// Stage and PlayType sit at tags 1 and 2 in the enter, clear and continue requests alike, so
	/// all three can be built from the same pair of values.
	/// </summary>
	[ProtoContract]
	public class StageEnterRequestMessage : MessageBase
	{
		[ProtoMember(1)] public int Stage;
		[ProtoMember(2)] public PlayType PlayType;
		[ProtoMember(3)] public List<ItemInfo> ItemUse = new List<ItemInfo>();

		public override MessageType MessageType { get { return MessageType.StageEnter; } }
	}

	[ProtoContract]
	public class StageEnterResultMessage : MessageBase
	{
		public override MessageType MessageType { get { return MessageType.StageEnter; } }
	}

	[ProtoContract]
	public class StageClearRequestMessage : MessageBase
	{
		[ProtoMember(1)] public int Stage;
		[ProtoMember(2)] public PlayType PlayType;
		[ProtoMember(3)] public int Score;
		/// <summary>
		/// False reports a failed play; Score, ItemUse and PlayLog are sent whatever its value.
		/// </summary>
		[ProtoMember(4)] public bool IsSuccess;
		[ProtoMember(5)] public List<ItemInfo> ItemUse = new List<ItemInfo>();
		[ProtoMember(6)] public PlayLogInfo PlayLog;

		public override MessageType MessageType { get { return MessageType.StageClear; } }
	}

	/// <summary>
	/// For a cleared bonus stage: the rewards of the star tiers newly reached, and the highest tier
	/// rewarded so far.
	/// </summary>
	[ProtoContract]
	public class StageClearResultMessage : MessageBase
	{
		[ProtoMember(1)] public List<StageClearRewardInfo> RewardInfos = new List<StageClearRewardInfo>();
		[ProtoMember(2)] public int ReceivedRewardTier;

		public override MessageType MessageType { get { return MessageType.StageClear; } }
	}

	[ProtoContract]
	public class StageContinueRequestMessage : MessageBase
	{
		[ProtoMember(1)] public int Stage;
		[ProtoMember(2)] public PlayType PlayType;

		public override MessageType MessageType { get { return MessageType.StageContinue; } }
	}
	#endregion

	#region Ranking
	[ProtoContract]
	public class RankingGlobalRequestMessage : MessageBase
	{
		[ProtoMember(1)] public int Stage;

		public override MessageType MessageType { get { return MessageType.RankingGlobal; } }
	}

	[ProtoContract]
	public class RankingGlobalResultMessage : MessageBase
	{
		[ProtoMember(1)] public List<ScoreInfo> ScoreInfos = new List<ScoreInfo>();
		/// <summary>
		/// A long, where stage numbers are int; the lower-case name affects nothing on the wire,
		/// which knows only tag 2.
		/// </summary>
		[ProtoMember(2)] public long userRanking;

		public override MessageType MessageType { get { return MessageType.RankingGlobal; } }
	}

	[ProtoContract]
	public class RankingFriendsRequestMessage : MessageBase
	{
		[ProtoMember(1)] public int Stage;
		[ProtoMember(2)] public List<string> FriendList = new List<string>();

		public override MessageType MessageType { get { return MessageType.RankingFriends; } }
	}

	[ProtoContract]
	public class RankingFriendsResultMessage : MessageBase
	{
		[ProtoMember(1)] public List<ScoreInfo> ScoreInfos = new List<ScoreInfo>();

		public override MessageType MessageType { get { return MessageType.RankingFriends; } }
	}
	#endregion

	#region Post
	[ProtoContract]
	public class PostDataRequestMessage : MessageBase
	{
		public override MessageType MessageType { get { return MessageType.PostData; } }
	}

	[ProtoContract]
	public class PostDataResultMessage : MessageBase
	{
		[ProtoMember(1)] public List<PostInfo> PostList = new List<PostInfo>();

		public override MessageType MessageType { get { return MessageType.PostData; } }
	}

	/// <summary>
	/// Claims the posts with these UIDs.
	/// </summary>
	[ProtoContract]
	public class PostReceiveRequestMessage : MessageBase
	{
		/// <summary>
		/// Same field name as PostDataResultMessage.PostList, but this is a list of post UID
		/// strings, not PostInfo objects, so the two cannot be copied into each other.
		/// </summary>
		[ProtoMember(1)] public List<string> PostList = new List<string>();

		public override MessageType MessageType { get { return MessageType.PostReceive; } }
	}

	/// <summary>
	/// Like the store, IAP, coupon, collection, mission, achievement, daily reward and share
	/// results, this answer carries its reward as one RewardResultInfo, so the same code can read
	/// the reward from each.
	/// </summary>
	[ProtoContract]
	public class PostReceiveResultMessage : MessageBase
	{
		[ProtoMember(1)] public RewardResultInfo RewardResult;

		public override MessageType MessageType { get { return MessageType.PostReceive; } }
	}
	#endregion

	#region Store
	[ProtoContract]
	public class StoreStockBuyRequestMessage : MessageBase
	{
		[ProtoMember(1)] public int StockId;

		public override MessageType MessageType { get { return MessageType.StoreStockBuy; } }
	}

	[ProtoContract]
	public class StoreStockBuyResultMessage : MessageBase
	{
		[ProtoMember(1)] public RewardResultInfo RewardResult;

		public override MessageType MessageType { get { return MessageType.StoreStockBuy; } }
	}

	/// <summary>
	/// Asks the server for the payload a store purchase of this IAP row is made with.
	/// </summary>
	[ProtoContract]
	public class IAPReadyRequest : MessageBase
	{
		[ProtoMember(1)] public int IapID;
		[ProtoMember(2)] public IAPPlatformType PlatformType;
		[ProtoMember(3)] public string Region;

		public override MessageType MessageType { get { return MessageType.IAPReady; } }
	}

	/// <summary>
	/// Its DeveloperPayload is what IAPValidationRequest sends back at tag 4, so a purchase runs
	/// IAPReady first, then the store purchase, then IAPValidation with the store's receipt.
	/// </summary>
	[ProtoContract]
	public class IAPReadyResult : MessageBase
	{
		[ProtoMember(1)] public string DeveloperPayload;

		public override MessageType MessageType { get { return MessageType.IAPReady; } }
	}

	/// <summary>
	/// The store's receipt of a purchase, for the server to check before it gives the reward.
	/// </summary>
	[ProtoContract]
	public class IAPValidationRequest : MessageBase
	{
		/// <summary>
		/// Tags 1 to 3 repeat the fields of IAPReadyRequest, so the validation names the same row,
		/// platform and region the payload was issued for.
		/// </summary>
		[ProtoMember(1)] public int IapID;
		[ProtoMember(2)] public IAPPlatformType PlatformType;
		[ProtoMember(3)] public string Region;
		[ProtoMember(4)] public string DeveloperPayload;
		[ProtoMember(5)] public string Receipt;

		public override MessageType MessageType { get { return MessageType.IAPValidation; } }
	}

	[ProtoContract]
	public class IAPValidationResult : MessageBase
	{
		[ProtoMember(1)] public RewardResultInfo RewardResult;

		public override MessageType MessageType { get { return MessageType.IAPValidation; } }
	}

	[ProtoContract]
	public class CouponUseRequest : MessageBase
	{
		[ProtoMember(1)] public string CouponKey;

		public override MessageType MessageType { get { return MessageType.CouponUse; } }
	}

	[ProtoContract]
	public class CouponUseResult : MessageBase
	{
		[ProtoMember(1)] public RewardResultInfo RewardResult;

		public override MessageType MessageType { get { return MessageType.CouponUse; } }
	}
	#endregion

	#region Character collection
	/// <summary>
	/// Claims the reward of a character collection whose characters the user owns.
	/// </summary>
	[ProtoContract]
	public class CharacterCollectionCompleteRequest : MessageBase
	{
		[ProtoMember(1)] public int CollectionID;

		public override MessageType MessageType { get { return MessageType.CharacterCollectionComplete; } }
	}

	[ProtoContract]
	public class CharacterCollectionCompleteResult : MessageBase
	{
		[ProtoMember(1)] public RewardResultInfo RewardResult;

		public override MessageType MessageType { get { return MessageType.CharacterCollectionComplete; } }
	}
	#endregion
}

namespace BPProtocol.ServiceModel.Requests
{
	#region Character
	/// <summary>
	/// This namespace is nested in BPProtocol, so MessageBase and MessageType resolve here without
	/// a using directive, while code elsewhere must import BPProtocol.ServiceModel.Requests to name
	/// these classes.
	/// </summary>
	[ProtoContract]
	public class CharacterGachaBuyRequest : MessageBase
	{
		[ProtoMember(1)] public CharacterGachaType GachaType;
		[ProtoMember(2)] public int StockId;
		[ProtoMember(3)] public bool IsCoupon;
		[ProtoMember(4)] public bool isDiscount;

		public override MessageType MessageType { get { return MessageType.CharacterGachaBuy; } }
	}

	[ProtoContract]
	public class CharacterGachaBuyResult : MessageBase
	{
		/// <summary>
		/// The character gained, a CharacterInfo of the same type as the entries of
		/// UserLoginResultMessage.CharacterInfos; it is null if the server sends none.
		/// </summary>
		[ProtoMember(1)] public CharacterInfo result;

		public override MessageType MessageType { get { return MessageType.CharacterGachaBuy; } }
	}

	/// <summary>
	/// Combines the material characters (UIDs) by a recipe into one drawn from the stock.
	/// </summary>
	[ProtoContract]
	public class CharacterCombineRequest : MessageBase
	{
		[ProtoMember(1)] public CharacterCombineType CombineType;
		[ProtoMember(2)] public int StockId;
		/// <summary>
		/// UIDs as strings, not CharacterInfo objects. The result returns only the new character
		/// and does not list which materials were consumed.
		/// </summary>
		[ProtoMember(3)] public List<string> MaterialCharacters = new List<string>();

		public override MessageType MessageType { get { return MessageType.CharacterCombine; } }
	}

	[ProtoContract]
	public class CharacterCombineResult : MessageBase
	{
		[ProtoMember(1)] public CharacterInfo result;

		public override MessageType MessageType { get { return MessageType.CharacterCombine; } }
	}

	[ProtoContract]
	public class CharacterChangeRequest : MessageBase
	{
		[ProtoMember(1)] public string UID;

		public override MessageType MessageType { get { return MessageType.CharacterChange; } }
	}
	#endregion

	#region Daily reward
	[ProtoContract]
	public class DailyRewardRefreshRequest : MessageBase
	{
		public override MessageType MessageType { get { return MessageType.DailyRewardRefresh; } }
	}

	/// <summary>
	/// The roulette's slots and when they expire.
	/// </summary>
	[ProtoContract]
	public class DailyRewardRefreshResult : MessageBase
	{
		/// <summary>
		/// Same element type as UserLoginResultMessage.DailyRewardList, and ExpireTime matches
		/// DailyRewardExpireTime in type, so the login values and these have the same shape.
		/// </summary>
		[ProtoMember(1)] public List<RewardInfo> RoulletteList = new List<RewardInfo>();
		[ProtoMember(2)] public DateTime ExpireTime;

		public override MessageType MessageType { get { return MessageType.DailyRewardRefresh; } }
	}

	/// <summary>
	/// A spin; isCash is set when it is the paid one.
	/// </summary>
	[ProtoContract]
	public class DailyRewardClaimRequest : MessageBase
	{
		[ProtoMember(1)] public bool isCash;

		public override MessageType MessageType { get { return MessageType.DailyRewardClaim; } }
	}

	[ProtoContract]
	public class DailyRewardClaimResult : MessageBase
	{
		/// <summary>
		/// One RewardInfo of the same type as the RoulletteList entries, beside the
		/// RewardResultInfo that the other reward answers carry alone.
		/// </summary>
		[ProtoMember(1)] public RewardInfo ResultRewardInfo;
		[ProtoMember(2)] public RewardResultInfo RewardResult;

		public override MessageType MessageType { get { return MessageType.DailyRewardClaim; } }
	}
	#endregion

	#region Decoration
	[ProtoContract]
	public class DecoBuyRequest : MessageBase
	{
		[ProtoMember(1)] public int DecoID;
		// The price paid: the Unlock pair (gold) when true, the Original pair (gems) when false.
		[ProtoMember(2)] public bool IsUnlocked;

		public override MessageType MessageType { get { return MessageType.DecoBuy; } }
	}

	[ProtoContract]
	public class DecoBuyResult : MessageBase
	{
		public override MessageType MessageType { get { return MessageType.DecoBuy; } }
	}

	/// <summary>
	/// The decorations whose place changed.
	/// </summary>
	[ProtoContract]
	public class DecoEquipRequest : MessageBase
	{
		[ProtoMember(1)] public List<DecoInfo> decoList = new List<DecoInfo>();

		public override MessageType MessageType { get { return MessageType.DecoEquip; } }
	}

	[ProtoContract]
	public class DecoEquipResult : MessageBase
	{
		public override MessageType MessageType { get { return MessageType.DecoEquip; } }
	}
	#endregion

	#region Mission and achievement
	[ProtoContract]
	public class MissionRewardRequest : MessageBase
	{
		[ProtoMember(1)] public int MissionID;

		public override MessageType MessageType { get { return MessageType.MissionReward; } }
	}

	[ProtoContract]
	public class MissionRewardResult : MessageBase
	{
		[ProtoMember(1)] public RewardResultInfo RewardResult;

		public override MessageType MessageType { get { return MessageType.MissionReward; } }
	}

	/// <summary>
	/// Asks for the day's new missions.
	/// </summary>
	[ProtoContract]
	public class MissionInfoRequest : MessageBase
	{
		public override MessageType MessageType { get { return MessageType.MissionInfo; } }
	}

	[ProtoContract]
	public class MissionInfoResult : MessageBase
	{
		/// <summary>
		/// Same types as MissionList and MissionExpireTime in the login result.
		/// </summary>
		[ProtoMember(1)] public List<MissionInfo> MissionInfoList = new List<MissionInfo>();
		[ProtoMember(2)] public DateTime MissionExpireTime;

		public override MessageType MessageType { get { return MessageType.MissionInfo; } }
	}

	[ProtoContract]
	public class AchievementRewardRequest : MessageBase
	{
		[ProtoMember(1)] public int AchievementID;

		public override MessageType MessageType { get { return MessageType.AchievementReward; } }
	}

	/// <summary>
	/// The reward, and the next achievement of the chain if there is one.
	/// </summary>
	[ProtoContract]
	public class AchievementRewardResult : MessageBase
	{
		/// <summary>
		/// Null when there is no next achievement: protobuf-net writes nothing for a null member
		/// and the receiver keeps null, so check it before use.
		/// </summary>
		[ProtoMember(1)] public AchievementInfo NextAchievement;
		[ProtoMember(2)] public RewardResultInfo RewardResult;

		public override MessageType MessageType { get { return MessageType.AchievementReward; } }
	}
	#endregion

	#region Share
	[ProtoContract]
	public class ShareRewardRequest : MessageBase
	{
		[ProtoMember(1)] public int Stage;

		public override MessageType MessageType { get { return MessageType.ShareReward; } }
	}

	[ProtoContract]
	public class ShareRewardResult : MessageBase
	{
		[ProtoMember(1)] public RewardResultInfo RewardResult;

		public override MessageType MessageType { get { return MessageType.ShareReward; } }
	}
	#endregion
}
