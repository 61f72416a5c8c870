namespace BPProtocol
{
	/// <summary>
	/// Result code of every request, carried in ResultPacket.ErrorType. Success is 1000001; the other
	/// codes follow it. Several names are compared as strings (ToString) with the error text the
	/// callbacks pass on, so their spelling is part of the protocol.
	/// </summary>
	public enum RequestErrorType
	{
		#region Protocol
		Success = 1000001,
		InvalidSessionKey = 1000002,
		InvalidChecksum = 1000003,
		DuplicateLogin = 1000004,
		ClientWebRequestFail = 1000005,
		unknownError = 1000006,
		invalidMessageFormatError = 1000007,
		databaseError = 1000008,
		transactionError = 1000009,
		transactionUpdateError = 1000010,
		verifyProcessError = 1000011,
		#endregion

		#region Account
		userNotFoundByUidError = 1000101,
		userNotFoundByIdErrorforLogin = 1000102,
		userAlreadyExistIdErrorforJoin = 1000103,
		userNotFoundByPlatformIDErrorforLogin = 1000104,
		userAlreadyExistPlatformIDErrorforJoin = 1000105,
		userAlreadyExistPlatformIDErrorforPlatformJoin = 1000106,
		userAlreadyExistPlatformIDErrorforPlatformLogin = 1000107,
		userNotFoundByPlatformIDErrorforPlatformLoadAccount = 1000108,
		userNotFoundByFacebookIDErrorforFacebookLoadAccount = 1000109,
		userAlreadyExistFacebookIDErrorforFacebookLogin = 1000110,
		userAlreadyExistFacebookIDErrorforFacebookJoin = 1000111,
		userNotFoundByFacebookIDErrorforFacebookLogin = 1000112,
		lastClearStageError = 1000113,
		#endregion

		#region Game
		StageCheckResultInvalidUnkown = 1000201,
		FIRST_ENTER_STAGE_ITEM_INFO_VALIDATION = 1000202,
		FriendStageBuyException = 1000203,
		CharacterCollectCompleted = 1000204,
		#endregion

		#region Coupon
		COUPON_USE_NON_EXISTING_USE_CASE_FAIL = 1000301,
		COUPON_USE_EXCEED_USE_LIMIT_COUNT_FAIL = 1000302,
		COUPON_USE_NON_EXISTING_COUPON_CHANNEL_FAIL = 1000303,
		COUPON_USE_INVALID_COUPON_KEY_FAIL = 1000304,
		COUPON_USE_NON_EXISTING_COUPON_KEY_FAIL = 1000305,
		COUPON_USE_EXPIRED_COUPON_FAIL = 1000306,
		#endregion

		#region In-app purchase
		IAP_ERROR_INVALIDATE_INVALID_SIGNATURE = 1000401,
		IAP_ERROR_INVALIDATE_ALREADY_REGIST = 1000402,
		IAP_ERROR_INVALIDATE_ALREADY_PURCHASED = 1000403,
		IAP_ERROR_INVALIDATE_NO_SUCH_PURCHASEINFO = 1000404,
		IAP_ERROR_INVALIDATE_ALREADY_VALIDATED = 1000405,
		IAP_ERROR_INVALIDATE_FORGED = 1000406,
		IAP_VALIDATION_STARTUP = 1000407,
		E_PURCHASE_NO = 1000408,
		E_INVALID_MALFORMED = 1000409,
		E_INVALID_INVALID = 1000410,
		E_INVALID_SOFTERR = 1000411,
		E_INVALID_RETRY = 1000412,
		E_INVALID_FRAUD = 1000413,
		E_INVALID_RECURVE = 1000414,
		#endregion

		#region Connection
		TIMEOUT = 1000501,
		INVALID_REQUEST = 1000502,
		EXPIRED_SESSION = 1000503,
		DISCONNECTED_SERVER = 1000504,
		SESSION_KEY = 1000505,
		UNIQUECONNECT_WORNING = 1000506,
		DUPLICATE_REQUEST = 1000507,
		#endregion
	}

	/// <summary>
	/// Names the message inside a MessagePacket. A request and its result carry the same value.
	/// RequestSpecialNotification is the relogin, which NetworkManager never keeps as the last
	/// request to resend.
	/// </summary>
	public enum MessageType
	{
		None = 0,
		RequestSpecialNotification = 1,
		UserJoin = 2,
		UserLogin = 3,
		PlatformJoin = 4,
		PlatformLoadAccount = 5,
		PlatformFriendInfo = 6,
		PlatformSendLife = 7,
		StageEnter = 8,
		StageClear = 9,
		StageContinue = 10,
		RankingGlobal = 11,
		RankingFriends = 12,
		PostData = 13,
		PostReceive = 14,
		StoreStockBuy = 15,
		IAPReady = 16,
		IAPValidation = 17,
		CouponUse = 18,
		CharacterGachaBuy = 19,
		CharacterCombine = 20,
		CharacterChange = 21,
		DailyRewardRefresh = 22,
		DailyRewardClaim = 23,
		DecoBuy = 24,
		DecoEquip = 25,
		MissionReward = 26,
		MissionInfo = 27,
		AchievementReward = 28,
		ShareReward = 29,
		CharacterCollectionComplete = 30,
	}

	public enum AuthenticaionType
	{
		Session = 0,
	}

	public enum DevicePlatformType
	{
		iOS = 0,
		Android = 1,
	}

	/// <summary>
	/// Account platform of a login: a guest account or one linked to Facebook.
	/// </summary>
	public enum PlatformType
	{
		kGuest = 0,
		kFacebook = 1,
	}

	/// <summary>
	/// Stage kind. Normal stages are the world map's stages, bonus stages the reward stages between
	/// them, event stages exist in the stage editor only.
	/// </summary>
	public enum PlayType
	{
		StageTypeNormal = 0,
		StageTypeBonus = 1,
		Event = 2,
		PlayType_EditorTest = 3,
	}

	/// <summary>
	/// Cast from the data tables' priceType and CurrencyType columns; kHeart is also a reward id.
	/// </summary>
	public enum CurrencyType
	{
		kNone = 0,
		kGold = 1,
		kCash = 2,
		kHeart = 3,
	}

	/// <summary>
	/// Cast from the data tables' rewardType column.
	/// </summary>
	public enum RewardType
	{
		kNone = 0,
		kGold = 1,
		kCash = 2,
		kLife = 3,
		kItem = 4,
		kCurrency = 5,
		kDiceCoin = 6,
		Chip = 7,
		kParrot = 8,
		kPeacock = 9,
		kResetLucky = 10,
		kUnlimitedLife = 11,
	}

	/// <summary>
	/// How a post's title or description is shown: as it is, as a StringBag key, or as a friend's name
	/// looked up by UID.
	/// </summary>
	public enum StringType
	{
		ACTUAL_TEXT = 0,
		STR_KEY = 1,
		FRIEND_NAME = 2,
	}

	public enum PostType
	{
		System = 0,
		Friend = 1,
	}

	public enum IAPPlatformType
	{
		kAppGoogle = 0,
	}

	/// <summary>
	/// Gacha pool, cast from the gacha stock table's gachaType.
	/// </summary>
	public enum CharacterGachaType
	{
		normal = 1,
		premium = 2,
	}

	/// <summary>
	/// Combine recipe, cast from the combine table's key (combineID).
	/// </summary>
	public enum CharacterCombineType
	{
	}
}
