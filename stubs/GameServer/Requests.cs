// Stand-in for the game server: reads a posted request packet, checks its session and hands the message to
// its handler; the answer is a result packet (base64url protobuf), as the client's NetworkManager reads it.
using System;
using System.Collections.Generic;
using System.Net;
using BPProtocol;
using BPProtocol.ServiceModel.DataContract;
using BPProtocol.ServiceModel.Requests;
using BPProtocol.Utility;

namespace GameServer
{
    public partial class Server
    {
        #region Users
        private readonly Dictionary<string, UserRecord> m_usersById = new Dictionary<string, UserRecord>();
        private readonly Dictionary<string, UserRecord> m_usersByUid = new Dictionary<string, UserRecord>();
        /// <summary>Store order ids whose receipt was validated already, of every user.</summary>
        private readonly HashSet<string> m_validatedOrders = new HashSet<string>();

        /// <summary>The record of the user with this UID, or null: what the host (tests) reads back.</summary>
        public UserRecord UserByUid(string uid)
        {
            lock (m_lock)
            {
                UserRecord user;
                m_usersByUid.TryGetValue(uid ?? string.Empty, out user);
                return user;
            }
        }
        #endregion

        /// <summary>
        /// A request the record or the tables don't allow: the handler stops and the client gets this code.
        /// </summary>
        private class Refused : Exception
        {
            public readonly RequestErrorType ErrorType;

            public Refused(RequestErrorType errorType) : base(errorType.ToString())
            {
                ErrorType = errorType;
            }
        }

        private static Exception refuse(RequestErrorType errorType)
        {
            return new Refused(errorType);
        }

        /// <summary>Mission and achievement progress changed by the request being answered.</summary>
        private UpdateInfo m_update;

        private string AnswerRequest(string form)
        {
            MessageType type = MessageType.None;
            ResultPacket result = new ResultPacket { ErrorType = RequestErrorType.Success };
            m_update = new UpdateInfo();
            UserRecord user = null;
            try
            {
                RequestPacket packet = ProtobufUtility.Deserialize<RequestPacket>(HttpBinaryEncodingUtility.FromBase64UrlString(formField(form, RequestPacket.kDataFields)));
                if (packet.RequestMessage == null)
                {
                    throw refuse(RequestErrorType.invalidMessageFormatError);
                }
                type = packet.RequestMessage.MessageType;
                byte[] payload = packet.RequestMessage.Payload ?? new byte[0];
                user = (type == MessageType.UserJoin || type == MessageType.UserLogin || type == MessageType.RequestSpecialNotification) ? null : session(packet);
                if (user != null && user.LastAnswer != null)
                {
                    // The last request again, its answer lost on the way: it was carried out, its answer goes again.
                    return user.LastAnswer;
                }
                MessageBase message = dispatch(type, payload, user);
                result.ResultMessage = message != null ? MessagePacket.PackMessage(message) : null;
            }
            catch (Refused refused)
            {
                result.ErrorType = refused.ErrorType;
                m_update = new UpdateInfo();
            }
            catch (Exception e) when (e is FormatException || e is ProtoBuf.ProtoException || e is System.IO.IOException)
            {
                result.ErrorType = RequestErrorType.invalidMessageFormatError;
            }
            result.ResultMessage = result.ResultMessage ?? new MessagePacket { MessageType = type, Payload = new byte[0] };
            result.UpdateInfo = m_update;
            string answer = HttpBinaryEncodingUtility.ToBase64UrlString(result.Encode());
            if (user != null)
            {
                user.LastAnswer = answer;
            }
            return answer;
        }

        private static string formField(string form, string name)
        {
            foreach (string pair in form.Split('&'))
            {
                int equals = pair.IndexOf('=');
                if (equals > 0 && WebUtility.UrlDecode(pair.Substring(0, equals)) == name)
                {
                    return WebUtility.UrlDecode(pair.Substring(equals + 1));
                }
            }
            throw new FormatException("no " + name + " field");
        }

        /// <summary>
        /// The user a signed request comes from. An unknown UID or another session key is InvalidSessionKey; a
        /// RequestNum below the last one of this session is InvalidChecksum (the client relogs in on it); the last
        /// one again is a resend, whose user keeps the answer it was given (LastAnswer).
        /// </summary>
        private UserRecord session(RequestPacket packet)
        {
            if (packet.AuthInfo == null || packet.AuthInfo.AuthType != AuthenticaionType.Session)
            {
                throw refuse(RequestErrorType.InvalidSessionKey);
            }
            AuthenticationSessionInfo info = ProtobufUtility.Deserialize<AuthenticationSessionInfo>(packet.AuthInfo.Payload ?? new byte[0]);
            UserRecord user;
            if (info.UID == null || !m_usersByUid.TryGetValue(info.UID, out user) || user.SessionKey != info.SessionKey)
            {
                throw refuse(RequestErrorType.InvalidSessionKey);
            }
            if (info.RequestNum == user.LastRequestNum && user.LastAnswer != null)
            {
                return user;
            }
            if (info.RequestNum <= user.LastRequestNum)
            {
                throw refuse(RequestErrorType.InvalidChecksum);
            }
            user.LastRequestNum = info.RequestNum;
            user.LastAnswer = null;
            return user;
        }

        private static T read<T>(byte[] payload)
        {
            return ProtobufUtility.Deserialize<T>(payload);
        }

        /// <summary>The handler of each message type; requests without a result get null.</summary>
        private MessageBase dispatch(MessageType type, byte[] payload, UserRecord user)
        {
            switch (type)
            {
            case MessageType.UserJoin: return join(read<UserJoinRequestMessage>(payload));
            case MessageType.UserLogin: return login(read<UserLoginRequestMessage>(payload));
            case MessageType.RequestSpecialNotification: return relogin(read<UserReloginRequestMessage>(payload));
            case MessageType.PlatformJoin: platformJoin(user, read<PlatformJoinRequestMessage>(payload)); return null;
            case MessageType.PlatformLoadAccount: return platformLoadAccount(read<PlatformLoadAccountRequestMessage>(payload));
            case MessageType.PlatformFriendInfo: return platformFriendInfo(read<PlatformFriendInfoRequestMessage>(payload));
            case MessageType.PlatformSendLife: return platformSendLife(user, read<PlatformSendLifeRequestMessage>(payload));
            case MessageType.StageEnter: return stageEnter(user, read<StageEnterRequestMessage>(payload));
            case MessageType.StageClear: return stageClear(user, read<StageClearRequestMessage>(payload));
            case MessageType.StageContinue: stageContinue(user, read<StageContinueRequestMessage>(payload)); return null;
            case MessageType.RankingGlobal: return rankingGlobal(user, read<RankingGlobalRequestMessage>(payload));
            case MessageType.RankingFriends: return rankingFriends(read<RankingFriendsRequestMessage>(payload));
            case MessageType.PostData: return postData(user);
            case MessageType.PostReceive: return postReceive(user, read<PostReceiveRequestMessage>(payload));
            case MessageType.StoreStockBuy: return storeStockBuy(user, read<StoreStockBuyRequestMessage>(payload));
            case MessageType.IAPReady: return iapReady(user, read<IAPReadyRequest>(payload));
            case MessageType.IAPValidation: return iapValidation(user, read<IAPValidationRequest>(payload));
            case MessageType.CouponUse: return couponUse(user, read<CouponUseRequest>(payload));
            case MessageType.CharacterGachaBuy: return gacha(user, read<CharacterGachaBuyRequest>(payload));
            case MessageType.CharacterCombine: return combine(user, read<CharacterCombineRequest>(payload));
            case MessageType.CharacterCollectionComplete: return collectionComplete(user, read<CharacterCollectionCompleteRequest>(payload));
            case MessageType.CharacterChange: characterChange(user, read<CharacterChangeRequest>(payload)); return null;
            case MessageType.DailyRewardRefresh: return dailyRewardRefresh(user);
            case MessageType.DailyRewardClaim: return dailyRewardClaim(user, read<DailyRewardClaimRequest>(payload));
            case MessageType.DecoBuy: return decoBuy(user, read<DecoBuyRequest>(payload));
            case MessageType.DecoEquip: return decoEquip(user, read<DecoEquipRequest>(payload));
            case MessageType.MissionReward: return missionReward(user, read<MissionRewardRequest>(payload));
            case MessageType.MissionInfo: return missionInfo(user);
            case MessageType.AchievementReward: return achievementReward(user, read<AchievementRewardRequest>(payload));
            case MessageType.ShareReward: return shareReward(user);
            default: throw refuse(RequestErrorType.invalidMessageFormatError);
            }
        }

        #region Record changes
        /// <summary>
        /// Gives one reward as a table row names it (rewardType, rewardID, amount) and adds it to result.
        /// kCurrency names the currency by its id (CurrencyType); kHeart is lives. Unlimited life runs amount
        /// hours more from its end, or from now when it has ended (as the client's GiveReward counts it).
        /// </summary>
        private RewardResultInfo give(UserRecord user, int rewardType, int rewardId, int amount, RewardResultInfo result)
        {
            if (rewardType == (int)RewardType.kCurrency)
            {
                rewardType = rewardId == (int)CurrencyType.kGold ? (int)RewardType.kGold : rewardId == (int)CurrencyType.kCash ? (int)RewardType.kCash : rewardId == (int)CurrencyType.kHeart ? (int)RewardType.kLife : (int)RewardType.kNone;
            }
            switch ((RewardType)rewardType)
            {
            case RewardType.kGold: user.Gold += amount; result.Gold += amount; break;
            case RewardType.kCash: user.Cash += amount; result.Cash += amount; break;
            case RewardType.kLife: refreshLives(user); user.LifeInfo.Value += amount; result.Life += amount; break;
            case RewardType.kUnlimitedLife:
                user.UnlimitedLife = (user.UnlimitedLife > DateTime.UtcNow ? user.UnlimitedLife : DateTime.UtcNow).AddHours(amount);
                result.UnlimitedLife += amount;
                break;
            case RewardType.kItem:
                addItem(user.ItemInfos, rewardId, amount);
                addItem(result.ItemInfos, rewardId, amount);
                break;
            }
            return result;
        }

        private static void addItem(List<ItemInfo> items, int itemId, int count)
        {
            ItemInfo item = items.Find(x => x.ItemID == itemId);
            if (item == null)
            {
                items.Add(new ItemInfo { ItemID = itemId, Count = count });
            }
            else
            {
                item.Count += count;
            }
        }

        /// <summary>
        /// Takes items used. Strict (before a play or a draw): more than the user holds is refused; otherwise (a
        /// report of use already made: login, stage clear) what the user holds of it is taken.
        /// </summary>
        private static void takeItems(UserRecord user, List<ItemInfo> used, bool strict)
        {
            foreach (ItemInfo use in used ?? new List<ItemInfo>())
            {
                ItemInfo item = user.ItemInfos.Find(x => x.ItemID == use.ItemID);
                if (strict && (item == null || item.Count < use.Count))
                {
                    throw refuse(RequestErrorType.verifyProcessError);
                }
            }
            foreach (ItemInfo use in used ?? new List<ItemInfo>())
            {
                ItemInfo item = user.ItemInfos.Find(x => x.ItemID == use.ItemID);
                if (item != null)
                {
                    item.Count -= Math.Min(item.Count, use.Count);
                }
            }
        }

        /// <summary>Takes a price in a currency (CurrencyType: gold, cash or lives); too little is refused.</summary>
        private void pay(UserRecord user, int currencyType, int price)
        {
            refreshLives(user);
            int held = currencyType == (int)CurrencyType.kGold ? user.Gold : currencyType == (int)CurrencyType.kCash ? user.Cash : currencyType == (int)CurrencyType.kHeart ? user.LifeInfo.Value : -1;
            if (held < price)
            {
                throw refuse(RequestErrorType.verifyProcessError);
            }
            if (currencyType == (int)CurrencyType.kGold) user.Gold -= price;
            if (currencyType == (int)CurrencyType.kCash) user.Cash -= price;
            if (currencyType == (int)CurrencyType.kHeart) spendLives(user, price);
        }

        /// <summary>Lives refill over time as GameConstants say (the client's RefreshableInfo.Refresh).</summary>
        private void refreshLives(UserRecord user)
        {
            user.LifeInfo.Refresh(constant("LifeRefreshAmount"), constant("LifeRefreshMinute") * 60, constant("MaxLife"));
        }

        /// <summary>Spends lives; from a full stock the refill clock starts now.</summary>
        private void spendLives(UserRecord user, int count)
        {
            refreshLives(user);
            if (user.LifeInfo.Value >= constant("MaxLife"))
            {
                user.LifeInfo.LastRefreshTime = DateTime.UtcNow;
            }
            user.LifeInfo.Value -= count;
        }

        private CharacterInfo addCharacter(UserRecord user, int dataId)
        {
            CharacterInfo character = new CharacterInfo { DataID = dataId, UID = Guid.NewGuid().ToString("N") };
            user.CharacterInfos.Add(character);
            if (!user.CharacterCollectionInfo.CharacterList.Contains(dataId))
            {
                user.CharacterCollectionInfo.CharacterList.Add(dataId);
            }
            return character;
        }

        private int starScore(UserRecord user)
        {
            int stars = 0;
            foreach (StageClearInfo info in user.StageClearInfos)
            {
                stars += starsOf(info.PlayType, info.Stage, info.Score);
            }
            return stars;
        }
        #endregion
    }
}
