// Stand-in for the game server: the in-memory record the server keeps for one account.
using System;
using System.Collections.Generic;
using BPProtocol;
using BPProtocol.ServiceModel.DataContract;

namespace GameServer
{
    public class UserRecord
    {
        #region Account
        public string ID;
        public string Password;
        public string UID;
        public string SessionKey;
        /// <summary>The highest RequestNum seen in this session; a number below it is refused.</summary>
        public int LastRequestNum;
        /// <summary>The answer given to LastRequestNum (null before one), given again when that request is resent.</summary>
        public string LastAnswer;
        /// <summary>The Facebook id linked by a platform join, or null for a guest.</summary>
        public string FacebookID;
        #endregion

        #region Player state
        public int Gold;
        public int Cash;
        public int LastClearStage;
        public List<StageClearInfo> StageClearInfos = new List<StageClearInfo>();
        public RefreshableInfo LifeInfo = new RefreshableInfo();
        public DateTime UnlimitedLife = DateTime.MinValue;
        public LifeSendInfo LifeSendInfo = new LifeSendInfo();
        public List<ItemInfo> ItemInfos = new List<ItemInfo>();
        public List<DecoInfo> DecoList = new List<DecoInfo>();
        public List<CharacterInfo> CharacterInfos = new List<CharacterInfo>();
        public string CurrentCharacter;
        public CharacterCollectionInfo CharacterCollectionInfo = new CharacterCollectionInfo();
        /// <summary>Continues bought in the current stage play; each one costs twice the one before.</summary>
        public int ContinueCount;
        public DateTime ShareLastCheck = DateTime.MinValue;
        public int ShareCount;
        #endregion

        #region Daily reward, missions, achievements
        public DateTime LastDailyRewardClaimTime = DateTime.MinValue;
        public DateTime DailyRewardExpireTime = DateTime.MinValue;
        public List<RewardInfo> DailyRewardList = new List<RewardInfo>();
        public DateTime MissionExpireTime = DateTime.MinValue;
        public List<MissionInfo> MissionList = new List<MissionInfo>();
        public List<AchievementInfo> AchievementList = new List<AchievementInfo>();
        /// <summary>Running totals per goal type since the account was made, which achievements count.</summary>
        public Dictionary<int, int> GoalTotals = new Dictionary<int, int>();
        #endregion

        #region Mail and purchases
        public List<PostInfo> Posts = new List<PostInfo>();
        /// <summary>Developer payloads given by IAP ready and not yet validated, with their IAP row.</summary>
        public Dictionary<string, int> IapPayloads = new Dictionary<string, int>();
        /// <summary>The coupon codes this user has used (each once).</summary>
        public HashSet<string> UsedCoupons = new HashSet<string>();
        #endregion
    }
}
