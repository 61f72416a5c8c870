// Stand-in for the game server: stage enter, clear and continue, rankings, missions and achievements.
using System;
using System.Collections.Generic;
using BPProtocol;
using BPProtocol.ServiceModel.DataContract;
using BPProtocol.ServiceModel.Requests;
using ElneFen.Data;

namespace GameServer
{
    public partial class Server
    {
        #region Goal types
        // The goal types of the mission and achievement tables (goalType column; the client's GoalType is cast
        // from it), as the tables' rows use them (their icons: stage, block, special, onetouch, skill, star).
        // Each is counted from the stage clear report and its play log.
        private const int kGoalClearStage = 1;
        private const int kGoalBrokenBlocks = 2;
        private const int kGoalCreatedPowerBlocks = 3;
        private const int kGoalBrokenBlocksOneTouch = 4;
        private const int kGoalUseSkills = 5;
        private const int kGoalClearLevelLastTouch = 6;
        private const int kGoalStarScore = 7;

        /// <summary>The daily mission whose goal is claiming the others (the client's MissionManager.AllClearMissionID).</summary>
        private const int kAllClearMissionID = 1;
        #endregion

        #region Stage
        /// <summary>
        /// A normal stage must be open (up to one past the last cleared, at most GameConstants' LastStage); a bonus
        /// stage needs BonusStageData's needStar stars over its startStage..endStage. Otherwise StageCheckResultInvalidUnkown.
        /// </summary>
        private void checkStage(UserRecord user, int stage, PlayType playType)
        {
            bool open = false;
            if (playType == PlayType.StageTypeNormal)
            {
                open = stage >= 1 && stage <= user.LastClearStage + 1 && stage <= constant("LastStage");
            }
            else if (playType == PlayType.StageTypeBonus && row(m_bonusStages, stage) != null)
            {
                PList bonus = row(m_bonusStages, stage);
                int stars = 0;
                foreach (StageClearInfo info in user.StageClearInfos)
                {
                    if (info.PlayType == PlayType.StageTypeNormal && info.Stage >= (int)bonus["startStage"] && info.Stage <= (int)bonus["endStage"])
                    {
                        stars += starsOf(info.PlayType, info.Stage, info.Score);
                    }
                }
                open = stars >= (int)bonus["needStar"];
            }
            if (!open)
            {
                throw refuse(RequestErrorType.StageCheckResultInvalidUnkown);
            }
        }

        /// <summary>Needs a life (or unlimited life) and the starting items chosen, which are taken.</summary>
        private StageEnterResultMessage stageEnter(UserRecord user, StageEnterRequestMessage request)
        {
            checkStage(user, request.Stage, request.PlayType);
            refreshLives(user);
            if (user.UnlimitedLife <= DateTime.UtcNow && user.LifeInfo.Value <= 0)
            {
                throw refuse(RequestErrorType.verifyProcessError);
            }
            takeItems(user, request.ItemUse, true);
            user.ContinueCount = 0;
            return new StageEnterResultMessage();
        }

        /// <summary>
        /// Takes the boosters used and counts the play log into missions and achievements. A failed play costs a
        /// life. A clear keeps the best score, opens the next stage and, on a bonus stage, gives the rewards of the
        /// star tiers newly reached (BonusStageData rewardType1..3).
        /// </summary>
        private StageClearResultMessage stageClear(UserRecord user, StageClearRequestMessage request)
        {
            checkStage(user, request.Stage, request.PlayType);
            takeItems(user, request.ItemUse, false);
            StageClearResultMessage result = new StageClearResultMessage();
            PlayLogInfo log = request.PlayLog ?? new PlayLogInfo();
            progress(user, kGoalBrokenBlocks, log.BrokenBlocks, false);
            progress(user, kGoalCreatedPowerBlocks, log.CreatedPowerBlocks, false);
            progress(user, kGoalBrokenBlocksOneTouch, log.BrokenBlocksOneTouch, true);
            progress(user, kGoalUseSkills, log.UseSkills, false);
            if (!request.IsSuccess)
            {
                refreshLives(user);
                if (user.UnlimitedLife <= DateTime.UtcNow && user.LifeInfo.Value > 0)
                {
                    spendLives(user, 1);
                }
                return result;
            }
            progress(user, kGoalClearStage, 1, false);
            progress(user, kGoalClearLevelLastTouch, log.ClearLevelLastTouch, false);
            StageClearInfo info = user.StageClearInfos.Find(x => x.PlayType == request.PlayType && x.Stage == request.Stage);
            if (info == null)
            {
                user.StageClearInfos.Add(info = new StageClearInfo { PlayType = request.PlayType, Stage = request.Stage });
            }
            info.Score = Math.Max(info.Score, request.Score);
            if (request.PlayType == PlayType.StageTypeNormal)
            {
                user.LastClearStage = Math.Max(user.LastClearStage, request.Stage);
            }
            else
            {
                PList bonus = row(m_bonusStages, request.Stage);
                int stars = starsOf(request.PlayType, request.Stage, info.Score);
                for (int tier = info.ReceivedRewardTier + 1; tier <= stars; tier++)
                {
                    result.RewardInfos.Add(new StageClearRewardInfo { RewardResult = give(user, (int)bonus["rewardType" + tier], (int)bonus["rewardID" + tier], (int)bonus["rewardValue" + tier], new RewardResultInfo()) });
                }
                info.ReceivedRewardTier = Math.Max(info.ReceivedRewardTier, stars);
                result.ReceivedRewardTier = info.ReceivedRewardTier;
            }
            progress(user, kGoalStarScore, starScore(user), true);
            return result;
        }

        /// <summary>Five more moves: GameConstants' StageContinuePrice, doubled for each continue already bought in this play.</summary>
        private void stageContinue(UserRecord user, StageContinueRequestMessage request)
        {
            pay(user, constant("StageContinuePriceType"), constant("StageContinuePrice") << user.ContinueCount);
            user.ContinueCount++;
        }
        #endregion

        #region Ranking
        /// <summary>Every score of the stage, best first, and this user's place (0: none).</summary>
        private RankingGlobalResultMessage rankingGlobal(UserRecord user, RankingGlobalRequestMessage request)
        {
            RankingGlobalResultMessage result = new RankingGlobalResultMessage();
            foreach (UserRecord other in m_usersById.Values)
            {
                StageClearInfo info = other.StageClearInfos.Find(x => x.PlayType == PlayType.StageTypeNormal && x.Stage == request.Stage);
                if (info != null)
                {
                    result.ScoreInfos.Add(new ScoreInfo { UID = other.UID, Score = info.Score });
                }
            }
            result.ScoreInfos.Sort((a, b) => b.Score.CompareTo(a.Score));
            result.userRanking = result.ScoreInfos.FindIndex(x => x.UID == user.UID) + 1;
            return result;
        }

        /// <summary>The best scores of the listed friends (UIDs) that cleared the stage.</summary>
        private RankingFriendsResultMessage rankingFriends(RankingFriendsRequestMessage request)
        {
            RankingFriendsResultMessage result = new RankingFriendsResultMessage();
            foreach (string uid in request.FriendList)
            {
                UserRecord friend;
                StageClearInfo info = m_usersByUid.TryGetValue(uid, out friend) ? friend.StageClearInfos.Find(x => x.PlayType == PlayType.StageTypeNormal && x.Stage == request.Stage) : null;
                if (info != null)
                {
                    result.ScoreInfos.Add(new ScoreInfo { UID = uid, Score = info.Score });
                }
            }
            return result;
        }
        #endregion

        #region Missions and achievements
        /// <summary>
        /// The day's missions: the all-clear mission plus as many others as its goalCount, drawn by missionProb;
        /// they expire at the next daily reset.
        /// </summary>
        private void newMissions(UserRecord user)
        {
            user.MissionList = new List<MissionInfo>();
            PList allClear = row(m_missions, kAllClearMissionID);
            List<string> pool = new List<string>(m_missions.Keys);
            pool.Remove(kAllClearMissionID.ToString());
            int count = allClear != null ? (int)allClear["goalCount"] : pool.Count;
            if (allClear != null)
            {
                user.MissionList.Add(new MissionInfo { MissionID = kAllClearMissionID });
            }
            while (count-- > 0 && pool.Count > 0)
            {
                string id = pick(pool, x => (int)((PList)m_missions[x])["missionProb"]);
                pool.Remove(id);
                user.MissionList.Add(new MissionInfo { MissionID = int.Parse(id) });
            }
            user.MissionExpireTime = lastReset(constant("DailyRefreshTime")).AddDays(1);
        }

        /// <summary>
        /// Counts value into a goal type (added, or kept as the highest when isHighest), for the running total the
        /// achievements show and the open missions of that type; what changed goes into the result's UpdateInfo.
        /// </summary>
        private void progress(UserRecord user, int goalType, int value, bool isHighest)
        {
            int total;
            user.GoalTotals.TryGetValue(goalType, out total);
            user.GoalTotals[goalType] = total = isHighest ? Math.Max(total, value) : total + value;
            foreach (MissionInfo mission in user.MissionList)
            {
                PList data = row(m_missions, mission.MissionID);
                if (mission.MissionID != kAllClearMissionID && !mission.IsClear && (int)data["goalType"] == goalType)
                {
                    setMissionCount(mission, isHighest ? Math.Max(mission.Count, value) : mission.Count + value);
                }
            }
            foreach (AchievementInfo achievement in user.AchievementList)
            {
                PList data = row(m_achievements, achievement.AchievementID);
                int count = Math.Min(total, (int)data["goalCount"]);
                if (!achievement.IsClear && (int)data["goalType"] == goalType && achievement.Count != count)
                {
                    achievement.Count = count;
                    if (!m_update.AchivementList.Contains(achievement)) m_update.AchivementList.Add(achievement);
                }
            }
        }

        private void setMissionCount(MissionInfo mission, int count)
        {
            count = Math.Min(count, (int)row(m_missions, mission.MissionID)["goalCount"]);
            if (mission.Count != count)
            {
                mission.Count = count;
                if (!m_update.MissionList.Contains(mission)) m_update.MissionList.Add(mission);
            }
        }

        /// <summary>The reward of a mission that reached its goal and was not claimed; each claim counts toward the all-clear mission.</summary>
        private MissionRewardResult missionReward(UserRecord user, MissionRewardRequest request)
        {
            MissionInfo mission = user.MissionList.Find(x => x.MissionID == request.MissionID);
            PList data = mission != null ? row(m_missions, mission.MissionID) : null;
            if (data == null || mission.IsClear || mission.Count < (int)data["goalCount"])
            {
                throw refuse(RequestErrorType.verifyProcessError);
            }
            mission.IsClear = true;
            MissionInfo allClear = user.MissionList.Find(x => x.MissionID == kAllClearMissionID);
            if (allClear != null && mission != allClear)
            {
                setMissionCount(allClear, allClear.Count + 1);
            }
            return new MissionRewardResult { RewardResult = give(user, (int)data["rewardType"], (int)data["rewardID"], (int)data["rewardValue"], new RewardResultInfo()) };
        }

        /// <summary>The day's missions; new ones once the last set expired.</summary>
        private MissionInfoResult missionInfo(UserRecord user)
        {
            dailyResets(user);
            return new MissionInfoResult { MissionInfoList = user.MissionList, MissionExpireTime = user.MissionExpireTime };
        }

        /// <summary>The reward of an achievement that reached its goal, and the next of its chain (prerequisiteID) if any.</summary>
        private AchievementRewardResult achievementReward(UserRecord user, AchievementRewardRequest request)
        {
            AchievementInfo achievement = user.AchievementList.Find(x => x.AchievementID == request.AchievementID);
            PList data = achievement != null ? row(m_achievements, achievement.AchievementID) : null;
            if (data == null || achievement.IsClear || achievement.Count < (int)data["goalCount"])
            {
                throw refuse(RequestErrorType.verifyProcessError);
            }
            achievement.IsClear = true;
            AchievementRewardResult result = new AchievementRewardResult { RewardResult = give(user, (int)data["rewardType"], (int)data["rewardID"], (int)data["rewardValue"], new RewardResultInfo()) };
            foreach (KeyValuePair<string, object> next in m_achievements)
            {
                PList nextData = (PList)next.Value;
                if ((int)nextData["prerequisiteID"] == achievement.AchievementID)
                {
                    int total;
                    user.GoalTotals.TryGetValue((int)nextData["goalType"], out total);
                    result.NextAchievement = new AchievementInfo { AchievementID = int.Parse(next.Key), Count = Math.Min(total, (int)nextData["goalCount"]) };
                    user.AchievementList.Add(result.NextAchievement);
                    break;
                }
            }
            return result;
        }
        #endregion
    }
}
