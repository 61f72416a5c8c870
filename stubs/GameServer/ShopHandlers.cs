// Stand-in for the game server: shop, purchases, characters, daily reward, decorations, mail and share.
using System;
using System.Collections.Generic;
using BPProtocol;
using BPProtocol.ServiceModel.Requests;
using ElneFen.Data;
using UnityEngine.Purchasing;

namespace GameServer
{
    public partial class Server
    {
        /// <summary>The roulette's slots (the client's UIDailyReward shows eight).</summary>
        private const int kRouletteSlots = 8;

        #region Shop and purchases
        /// <summary>A StoreStock row on sale: its price taken, its reward given.</summary>
        private StoreStockBuyResultMessage storeStockBuy(UserRecord user, StoreStockBuyRequestMessage request)
        {
            PList stock = row(m_storeStock, request.StockId);
            if (stock == null || !onSale(stock))
            {
                throw refuse(RequestErrorType.invalidMessageFormatError);
            }
            if (starScore(user) < (int)stock["limitStar"] || user.LastClearStage < (int)stock["limitStage"])
            {
                throw refuse(RequestErrorType.verifyProcessError);
            }
            pay(user, (int)stock["priceType"], (int)stock["priceValue"]);
            return new StoreStockBuyResultMessage { RewardResult = give(user, (int)stock["rewardType"], (int)stock["rewardId"], (int)stock["amount"], new RewardResultInfo()) };
        }

        /// <summary>A developer payload for one store purchase of an IAP row, kept until its receipt is validated.</summary>
        private IAPReadyResult iapReady(UserRecord user, IAPReadyRequest request)
        {
            if (row(m_iap, request.IapID) == null)
            {
                throw refuse(RequestErrorType.invalidMessageFormatError);
            }
            string payload = Guid.NewGuid().ToString("N");
            user.IapPayloads.Add(payload, request.IapID);
            return new IAPReadyResult { DeveloperPayload = payload };
        }

        /// <summary>
        /// Gives the IAP row's reward for a receipt the billing stand-in signed (PurchasingReceipt.cs):
        /// IAP_ERROR_INVALIDATE_INVALID_SIGNATURE for any other text, _FORGED when it is for another product or
        /// payload, _ALREADY_VALIDATED for an order validated before, _NO_SUCH_PURCHASEINFO for a payload this
        /// user was not given.
        /// </summary>
        private IAPValidationResult iapValidation(UserRecord user, IAPValidationRequest request)
        {
            PList iap = row(m_iap, request.IapID);
            if (iap == null)
            {
                throw refuse(RequestErrorType.invalidMessageFormatError);
            }
            string productId, developerPayload, orderId, purchaseToken;
            if (!StandInReceipt.Verify(request.Receipt, out productId, out developerPayload, out orderId, out purchaseToken))
            {
                throw refuse(RequestErrorType.IAP_ERROR_INVALIDATE_INVALID_SIGNATURE);
            }
            if (productId != (string)iap["google"] || developerPayload != request.DeveloperPayload)
            {
                throw refuse(RequestErrorType.IAP_ERROR_INVALIDATE_FORGED);
            }
            if (m_validatedOrders.Contains(orderId))
            {
                throw refuse(RequestErrorType.IAP_ERROR_INVALIDATE_ALREADY_VALIDATED);
            }
            int iapId;
            if (!user.IapPayloads.TryGetValue(developerPayload, out iapId) || iapId != request.IapID)
            {
                throw refuse(RequestErrorType.IAP_ERROR_INVALIDATE_NO_SUCH_PURCHASEINFO);
            }
            user.IapPayloads.Remove(developerPayload);
            m_validatedOrders.Add(orderId);
            return new IAPValidationResult { RewardResult = give(user, (int)iap["rewardType"], (int)iap["rewardID"], (int)iap["amount"], new RewardResultInfo()) };
        }

        /// <summary>
        /// The reward of a coupon of the server's coupon table, by its code, once per user:
        /// COUPON_USE_NON_EXISTING_COUPON_KEY_FAIL for a code not in the table, COUPON_USE_EXPIRED_COUPON_FAIL past
        /// its expireDate, COUPON_USE_EXCEED_USE_LIMIT_COUNT_FAIL when this user used it before.
        /// </summary>
        private CouponUseResult couponUse(UserRecord user, CouponUseRequest request)
        {
            PList coupon = m_coupons[request.CouponKey ?? string.Empty] as PList;
            if (coupon == null)
            {
                throw refuse(RequestErrorType.COUPON_USE_NON_EXISTING_COUPON_KEY_FAIL);
            }
            if (DateTime.UtcNow > date(coupon["expireDate"], DateTime.MaxValue))
            {
                throw refuse(RequestErrorType.COUPON_USE_EXPIRED_COUPON_FAIL);
            }
            if (!user.UsedCoupons.Add(request.CouponKey))
            {
                throw refuse(RequestErrorType.COUPON_USE_EXCEED_USE_LIMIT_COUNT_FAIL);
            }
            return new CouponUseResult { RewardResult = give(user, (int)coupon["rewardType"], (int)coupon["rewardID"], (int)coupon["amount"], new RewardResultInfo()) };
        }
        #endregion

        #region Characters
        /// <summary>A character id drawn from the stock's pool: the RandomTable entry of its gachaID, by prob.</summary>
        private int drawCharacter(PList stock)
        {
            List<object> pool = (List<object>)m_randomTable[((int)stock["gachaID"]).ToString()];
            return (int)((PList)pick(pool, x => (int)((PList)x)["prob"]))["rewardID"];
        }

        /// <summary>
        /// A draw from a GachaStock row of the request's gacha type that is on sale, paid with one of its coupon
        /// items, its discount price (the "one more" draw) or its price.
        /// </summary>
        private CharacterGachaBuyResult gacha(UserRecord user, CharacterGachaBuyRequest request)
        {
            PList stock = row(m_gachaStock, request.StockId);
            if (stock == null || (int)stock["gachaType"] != (int)request.GachaType || !onSale(stock))
            {
                throw refuse(RequestErrorType.invalidMessageFormatError);
            }
            if (request.IsCoupon)
            {
                takeItems(user, new List<ItemInfo> { new ItemInfo { ItemID = (int)stock["couponID"], Count = 1 } }, true);
            }
            else
            {
                pay(user, (int)stock["priceType"], (int)stock[request.isDiscount ? "priceDiscountValue" : "priceValue"]);
            }
            return new CharacterGachaBuyResult { result = addCharacter(user, drawCharacter(stock)) };
        }

        /// <summary>
        /// A CharacterCombine recipe (by combineID): materialCount owned characters of materialGrade are used up
        /// for one drawn from a stock of the recipe's gacha type, whose price is the fee.
        /// </summary>
        private CharacterCombineResult combine(UserRecord user, CharacterCombineRequest request)
        {
            PList recipe = row(m_characterCombine, (int)request.CombineType);
            PList stock = row(m_gachaStock, request.StockId);
            if (recipe == null || stock == null || (int)stock["gachaType"] != (int)recipe["gachaType"] || !onSale(stock))
            {
                throw refuse(RequestErrorType.invalidMessageFormatError);
            }
            List<CharacterInfo> materials = new List<CharacterInfo>();
            foreach (string uid in request.MaterialCharacters)
            {
                CharacterInfo material = user.CharacterInfos.Find(x => x.UID == uid);
                if (material == null || materials.Contains(material) || (int)row(m_characters, material.DataID)["grade"] != (int)recipe["materialGrade"])
                {
                    throw refuse(RequestErrorType.verifyProcessError);
                }
                materials.Add(material);
            }
            if (materials.Count != (int)recipe["materialCount"])
            {
                throw refuse(RequestErrorType.verifyProcessError);
            }
            pay(user, (int)stock["priceType"], (int)stock["priceValue"]);
            CharacterInfo result = addCharacter(user, drawCharacter(stock));
            foreach (CharacterInfo material in materials)
            {
                user.CharacterInfos.Remove(material);
                if (user.CurrentCharacter == material.UID)
                {
                    user.CurrentCharacter = result.UID;
                }
            }
            return new CharacterCombineResult { result = result };
        }

        /// <summary>
        /// The reward of a CharacterCollection row, once, when every character of the row has been collected:
        /// CharacterCollectCompleted when it was claimed before, verifyProcessError while one is missing.
        /// </summary>
        private CharacterCollectionCompleteResult collectionComplete(UserRecord user, CharacterCollectionCompleteRequest request)
        {
            PList collection = row(m_characterCollection, request.CollectionID);
            if (collection == null)
            {
                throw refuse(RequestErrorType.invalidMessageFormatError);
            }
            if (user.CharacterCollectionInfo.CompletedCollectionList.Contains(request.CollectionID))
            {
                throw refuse(RequestErrorType.CharacterCollectCompleted);
            }
            foreach (object character in (List<object>)collection["character"])
            {
                if (!user.CharacterCollectionInfo.CharacterList.Contains((int)character))
                {
                    throw refuse(RequestErrorType.verifyProcessError);
                }
            }
            user.CharacterCollectionInfo.CompletedCollectionList.Add(request.CollectionID);
            return new CharacterCollectionCompleteResult { RewardResult = give(user, (int)collection["rewardType"], (int)collection["rewardID"], (int)collection["amount"], new RewardResultInfo()) };
        }

        private void characterChange(UserRecord user, CharacterChangeRequest request)
        {
            if (user.CharacterInfos.Find(x => x.UID == request.UID) == null)
            {
                throw refuse(RequestErrorType.verifyProcessError);
            }
            user.CurrentCharacter = request.UID;
        }
        #endregion

        #region Daily reward
        /// <summary>The roulette's slots, drawn from DailyRewardClient by probSelect; they expire at the next daily reset.</summary>
        private DailyRewardRefreshResult dailyRewardRefresh(UserRecord user)
        {
            List<object> rows = new List<object>(dailyRewardRows());
            user.DailyRewardList = new List<RewardInfo>();
            while (user.DailyRewardList.Count < kRouletteSlots && rows.Count > 0)
            {
                PList slot = (PList)pick(rows, x => (int)((PList)x)["probSelect"]);
                rows.Remove(slot);
                user.DailyRewardList.Add(new RewardInfo { RewardType = (RewardType)(int)slot["rewardType"], TypeID = (int)slot["rewardID"], Amount = (int)slot["amount"] });
            }
            user.DailyRewardExpireTime = lastReset(constant("DailyRefreshTime")).AddDays(1);
            return new DailyRewardRefreshResult { RoulletteList = user.DailyRewardList, ExpireTime = user.DailyRewardExpireTime };
        }

        private List<object> dailyRewardRows()
        {
            foreach (KeyValuePair<string, object> entry in m_dailyReward)
            {
                return (List<object>)entry.Value;
            }
            return new List<object>();
        }

        /// <summary>
        /// A spin: one of the slots by probRoulette, given. The first spin after the daily reset is free; another
        /// one must be the paid one (isCash: DailyRewardRefreshPrice in DailyRewardRefreshPriceType).
        /// </summary>
        private DailyRewardClaimResult dailyRewardClaim(UserRecord user, DailyRewardClaimRequest request)
        {
            if (user.DailyRewardList.Count == 0 || user.DailyRewardExpireTime < DateTime.UtcNow)
            {
                dailyRewardRefresh(user);
            }
            bool isFree = user.LastDailyRewardClaimTime <= lastReset(constant("DailyRefreshTime"));
            if (request.isCash)
            {
                pay(user, constant("DailyRewardRefreshPriceType"), constant("DailyRewardRefreshPrice"));
            }
            else if (!isFree)
            {
                throw refuse(RequestErrorType.verifyProcessError);
            }
            List<object> rows = dailyRewardRows();
            RewardInfo prize = pick(user.DailyRewardList, slot =>
            {
                PList data = (PList)rows.Find(x => (int)((PList)x)["rewardType"] == (int)slot.RewardType && (int)((PList)x)["rewardID"] == slot.TypeID && (int)((PList)x)["amount"] == slot.Amount);
                return data != null ? (int)data["probRoulette"] : 0;
            });
            user.LastDailyRewardClaimTime = DateTime.UtcNow;
            return new DailyRewardClaimResult { ResultRewardInfo = prize, RewardResult = give(user, (int)prize.RewardType, prize.TypeID, prize.Amount, new RewardResultInfo()) };
        }
        #endregion

        #region Decorations
        /// <summary>
        /// A decoration from DecorationData, owned unplaced (Index -1). Its price is the pair the user chose: the
        /// Unlock pair (gold, the list's gold price), only once the user's stars reach UnlockStar, or the Original
        /// pair (cash).
        /// </summary>
        private DecoBuyResult decoBuy(UserRecord user, DecoBuyRequest request)
        {
            PList deco = row(m_decorations, request.DecoID);
            if (deco == null)
            {
                throw refuse(RequestErrorType.invalidMessageFormatError);
            }
            if (request.IsUnlocked && starScore(user) < (int)deco["UnlockStar"])
            {
                throw refuse(RequestErrorType.verifyProcessError);
            }
            string pair = request.IsUnlocked ? "Unlock" : "Original";
            pay(user, (int)deco["CurrencyType" + pair], (int)deco["CurrencyValue" + pair]);
            user.DecoList.Add(new DecoInfo { DecoID = request.DecoID, Index = -1 });
            return new DecoBuyResult();
        }

        /// <summary>
        /// The decorations whose place changed: each moves an owned one of that id whose place is not among those
        /// sent to its new Index (-1: taken off).
        /// </summary>
        private DecoEquipResult decoEquip(UserRecord user, DecoEquipRequest request)
        {
            foreach (DecoInfo changed in request.decoList)
            {
                DecoInfo owned = user.DecoList.Find(x => x.DecoID == changed.DecoID && !request.decoList.Exists(y => y.DecoID == x.DecoID && y.Index == x.Index));
                if (owned == null && !user.DecoList.Exists(x => x.DecoID == changed.DecoID && x.Index == changed.Index))
                {
                    throw refuse(RequestErrorType.verifyProcessError);
                }
                if (owned != null)
                {
                    owned.Index = changed.Index;
                }
            }
            return new DecoEquipResult();
        }
        #endregion

        #region Mail and share
        /// <summary>The user's posts that have not expired.</summary>
        private PostDataResultMessage postData(UserRecord user)
        {
            user.Posts.RemoveAll(x => x.ExpiredTime <= DateTime.UtcNow);
            return new PostDataResultMessage { PostList = user.Posts };
        }

        /// <summary>The rewards of the listed posts (UIDs); the posts are removed.</summary>
        private PostReceiveResultMessage postReceive(UserRecord user, PostReceiveRequestMessage request)
        {
            RewardResultInfo result = new RewardResultInfo();
            foreach (string uid in request.PostList)
            {
                PostInfo post = user.Posts.Find(x => x.UID == uid && x.ExpiredTime > DateTime.UtcNow);
                if (post != null)
                {
                    user.Posts.Remove(post);
                    give(user, (int)post.Reward.RewardType, post.Reward.TypeID, post.Reward.Amount, result);
                }
            }
            return new PostReceiveResultMessage { RewardResult = result };
        }

        /// <summary>GameConstants' ShareRewardGold, up to ShareDailyLimit shares a day.</summary>
        private ShareRewardResult shareReward(UserRecord user)
        {
            dailyResets(user);
            if (user.ShareCount >= constant("ShareDailyLimit"))
            {
                throw refuse(RequestErrorType.verifyProcessError);
            }
            user.ShareCount++;
            user.ShareLastCheck = DateTime.UtcNow;
            return new ShareRewardResult { RewardResult = give(user, (int)RewardType.kGold, 0, constant("ShareRewardGold"), new RewardResultInfo()) };
        }
        #endregion
    }
}
