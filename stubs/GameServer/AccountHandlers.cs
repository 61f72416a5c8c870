// Stand-in for the game server: the account requests (join, login, relogin, Facebook link, friends, lives sent).
using System;
using System.Collections.Generic;
using BPProtocol;
using BPProtocol.ServiceModel.DataContract;
using BPProtocol.Utility;
using ElneFen.Data;

namespace GameServer
{
    public partial class Server
    {
        #region Join and login
        /// <summary>A new account with what DefaultGive hands out: gold, cash, lives, items, decorations and a first character.</summary>
        private UserJoinResultMessage join(UserJoinRequestMessage request)
        {
            if (string.IsNullOrEmpty(request.Id) || m_usersById.ContainsKey(request.Id))
            {
                throw refuse(RequestErrorType.userAlreadyExistIdErrorforJoin);
            }
            UserRecord user = new UserRecord { ID = request.Id, Password = request.Password, UID = Guid.NewGuid().ToString("N") };
            user.Gold = (int)m_defaultGive["gold"];
            user.Cash = (int)m_defaultGive["cash"];
            user.LifeInfo = new RefreshableInfo { Value = (int)m_defaultGive["life"], LastRefreshTime = DateTime.UtcNow };
            foreach (KeyValuePair<string, object> item in (PList)m_defaultGive["item"])
            {
                addItem(user.ItemInfos, int.Parse(item.Key), (int)item.Value);
            }
            foreach (KeyValuePair<string, object> deco in (PList)m_defaultGive["deco"])
            {
                for (int i = 0; i < (int)deco.Value; i++)
                {
                    user.DecoList.Add(new DecoInfo { DecoID = int.Parse(deco.Key), Index = -1 });
                }
            }
            // The first character is drawn from the pool of the gacha stock DefaultGive names.
            user.CurrentCharacter = addCharacter(user, drawCharacter(row(m_gachaStock, (int)m_defaultGive["characterGachaStock"]))).UID;
            foreach (KeyValuePair<string, object> achievement in m_achievements)
            {
                if ((int)((PList)achievement.Value)["prerequisiteID"] == 0)
                {
                    user.AchievementList.Add(new AchievementInfo { AchievementID = int.Parse(achievement.Key) });
                }
            }
            m_usersById.Add(user.ID, user);
            m_usersByUid.Add(user.UID, user);
            return new UserJoinResultMessage();
        }

        private UserRecord account(string id, string password)
        {
            UserRecord user;
            if (id == null || !m_usersById.TryGetValue(id, out user) || user.Password != password)
            {
                throw refuse(RequestErrorType.userNotFoundByIdErrorforLogin);
            }
            return user;
        }

        /// <summary>A new session, the items used since the last login taken, and the whole player state.</summary>
        private UserLoginResultMessage login(UserLoginRequestMessage request)
        {
            UserRecord user = account(request.ID, request.Password);
            user.SessionKey = Guid.NewGuid().ToString("N");
            user.LastRequestNum = 0;
            user.LastAnswer = null;
            takeItems(user, request.ItemUse, false);
            refreshLives(user);
            dailyResets(user);
            return new UserLoginResultMessage
            {
                UID = user.UID,
                SessionKey = user.SessionKey,
                Platform = user.FacebookID != null ? PlatformType.kFacebook : PlatformType.kGuest,
                LastClearStage = user.LastClearStage,
                StageClearInfos = user.StageClearInfos,
                StarScore = new VersionCacheInfo { Value = starScore(user) },
                Gold = user.Gold,
                Cash = user.Cash,
                LifeInfo = user.LifeInfo,
                UnlimitedLife = user.UnlimitedLife,
                LifeSendInfo = user.LifeSendInfo,
                ItemInfos = user.ItemInfos,
                DecoList = user.DecoList,
                CharacterInfos = user.CharacterInfos,
                CurrentCharacter = user.CurrentCharacter,
                CharacterCollectionInfo = user.CharacterCollectionInfo,
                FriendsCacheInfo = new FriendsCacheInfo(),
                ShareLastCheck = user.ShareLastCheck,
                ShareCount = user.ShareCount,
                LastDailyRewardClaimTime = user.LastDailyRewardClaimTime,
                DailyRewardExpireTime = user.DailyRewardExpireTime,
                DailyRewardList = user.DailyRewardList,
                MissionExpireTime = user.MissionExpireTime,
                MissionList = user.MissionList,
                AchievementList = user.AchievementList,
            };
        }

        /// <summary>
        /// A new session key for the session the client held. When another login has replaced that session since,
        /// the answer is DuplicateLogin (the client then goes back to login).
        /// </summary>
        private UserReloginResultMessage relogin(UserReloginRequestMessage request)
        {
            UserRecord user = account(request.ID, request.Password);
            if (request.LastSessionKey != user.SessionKey)
            {
                throw refuse(RequestErrorType.DuplicateLogin);
            }
            user.SessionKey = Guid.NewGuid().ToString("N");
            user.LastRequestNum = 0;
            user.LastAnswer = null;
            return new UserReloginResultMessage { SessionKey = user.SessionKey };
        }

        /// <summary>What starts again at the daily reset: the missions, the share count and the lives sent.</summary>
        private void dailyResets(UserRecord user)
        {
            if (user.MissionExpireTime <= DateTime.UtcNow)
            {
                newMissions(user);
            }
            if (user.ShareLastCheck < lastReset(constant("DailyRefreshTime")))
            {
                user.ShareCount = 0;
            }
            if (user.LifeSendInfo.LastSendTime < lastReset((int)m_socialConfig["resetHour"]))
            {
                user.LifeSendInfo.SendCount = 0;
                user.LifeSendInfo.LifeSendFriendInfos.Clear();
            }
        }
        #endregion

        #region Facebook
        private static string facebookId(PlatformInfo platformInfo)
        {
            if (platformInfo == null || platformInfo.PlatformType != PlatformType.kFacebook || platformInfo.Payload == null)
            {
                throw refuse(RequestErrorType.invalidMessageFormatError);
            }
            return ProtobufUtility.Deserialize<FacebookInfo>(platformInfo.Payload).FBID;
        }

        private UserRecord facebookUser(string fbId)
        {
            foreach (UserRecord user in m_usersById.Values)
            {
                if (user.FacebookID == fbId)
                {
                    return user;
                }
            }
            return null;
        }

        /// <summary>
        /// Links the Facebook id to this account. Linked here already: userAlreadyExistPlatformIDErrorforPlatformJoin;
        /// linked to another account: userAlreadyExistFacebookIDErrorforFacebookJoin unless IsOverwrite moves it here.
        /// </summary>
        private void platformJoin(UserRecord user, PlatformJoinRequestMessage request)
        {
            string fbId = facebookId(request.PlatformInfo);
            UserRecord owner = facebookUser(fbId);
            if (owner == user)
            {
                throw refuse(RequestErrorType.userAlreadyExistPlatformIDErrorforPlatformJoin);
            }
            if (owner != null && !request.IsOverwrite)
            {
                throw refuse(RequestErrorType.userAlreadyExistFacebookIDErrorforFacebookJoin);
            }
            if (owner != null)
            {
                owner.FacebookID = null;
            }
            user.FacebookID = fbId;
        }

        /// <summary>The credentials of the account the Facebook id is linked to.</summary>
        private PlatformLoadAccountResultMessage platformLoadAccount(PlatformLoadAccountRequestMessage request)
        {
            UserRecord owner = facebookUser(facebookId(request.PlatformInfo));
            if (owner == null)
            {
                throw refuse(RequestErrorType.userNotFoundByFacebookIDErrorforFacebookLoadAccount);
            }
            return new PlatformLoadAccountResultMessage { ID = owner.ID, Password = owner.Password };
        }

        /// <summary>The accounts linked to the listed Facebook ids, as the map and home screens show friends.</summary>
        private PlatformFriendInfoResultMessage platformFriendInfo(PlatformFriendInfoRequestMessage request)
        {
            PlatformFriendInfoResultMessage result = new PlatformFriendInfoResultMessage();
            foreach (string fbId in request.FriendList)
            {
                UserRecord friend = facebookUser(fbId);
                if (friend != null)
                {
                    result.FriendInfos.Add(new FriendInfo { UID = friend.UID, PlatformUID = fbId, LastClearStage = friend.LastClearStage, StarScore = starScore(friend), CurrentCharacter = friend.CurrentCharacter, CharacterInfos = friend.CharacterInfos, DecoInfos = friend.DecoList });
                }
            }
            return result;
        }

        /// <summary>
        /// A life to each listed friend (UIDs): a post in the friend's mail, within SocialConfig's daily limits
        /// (in total and per friend; more is refused).
        /// </summary>
        private PlatformSendLifeResultMessage platformSendLife(UserRecord user, PlatformSendLifeRequestMessage request)
        {
            dailyResets(user);
            LifeSendInfo sent = user.LifeSendInfo;
            foreach (string uid in request.FriendList)
            {
                LifeSendFriendInfo friend = sent.LifeSendFriendInfos.Find(x => x.UID == uid);
                if ((friend != null && friend.SendCount >= (int)m_socialConfig["lifeSendDailyLimitPerFriend"]) || sent.SendCount + request.FriendList.Count > (int)m_socialConfig["lifeSendDailyLimit"])
                {
                    throw refuse(RequestErrorType.verifyProcessError);
                }
            }
            foreach (string uid in request.FriendList)
            {
                LifeSendFriendInfo friend = sent.LifeSendFriendInfos.Find(x => x.UID == uid);
                if (friend == null)
                {
                    sent.LifeSendFriendInfos.Add(friend = new LifeSendFriendInfo { UID = uid });
                }
                friend.SendCount++;
                sent.SendCount++;
                UserRecord receiver;
                if (m_usersByUid.TryGetValue(uid, out receiver))
                {
                    receiver.Posts.Add(new PostInfo
                    {
                        UID = Guid.NewGuid().ToString("N"),
                        PostType = PostType.Friend,
                        TitleType = StringType.FRIEND_NAME,
                        Title = user.UID,
                        DescriptionType = StringType.STR_KEY,
                        Description = "post.description.life",
                        Reward = new RewardInfo { RewardType = RewardType.kLife, Amount = 1 },
                        ExpiredTime = DateTime.UtcNow.AddMinutes((int)m_socialConfig["postExpiredMinute"]),
                    });
                }
            }
            sent.LastSendTime = DateTime.UtcNow;
            return new PlatformSendLifeResultMessage();
        }
        #endregion
    }
}
