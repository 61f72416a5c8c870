/*
 * Drives one bonus-stage marker on the stage map. Initialize caches the child objects, writes the
 * stars-earned-over-stars-needed text and hides the star display. UpdateStageInfo then picks the
 * closed or idle animator state from cleared-stage progress and the star check, and lights the
 * earned stars. Initialize must run first, because the other methods use the animator and star
 * objects it caches. PrePlaySetting and PlayOpenBonusAnimation only switch animator states, so a
 * caller can close the icon and later play its opening.
 */
using ElneFen.Logic;
using BPProtocol;
using DG.Tweening;
using PelbeLor.Library;
using UnityEngine;

public class BonusStageIcon : MonoBehaviour
{
    private int m_bonusStageNum;
    private BoxCollider2D m_colider;
    private GameObject m_lockedIcon;
    private SpriteRenderer m_stageIconSpriteRenderer;

    // Stars Object
    private GameObject[] m_starRateStars;
    private GameObject m_starRateBack;
    private TMPro.TextMeshPro m_textBonusStarValue;

    private Animator m_bonusStageAnimator;

    public int BonusStageNum
    {
        get
        {
            return m_bonusStageNum;
        }
    }

    public void Initialize(int stageNum)
    {
        this.m_bonusStageNum = stageNum;
        this.m_colider = GetComponent<BoxCollider2D>();
        this.m_lockedIcon = transform.FindChild($"LockIcon").gameObject;
        this.m_stageIconSpriteRenderer = transform.FindChild($"StageIcon").GetComponent<SpriteRenderer>();
        this.m_starRateBack = transform.FindChild("StarRates/Back").gameObject;
        this.m_textBonusStarValue = transform.FindChild("TextStar").GetComponent<TMPro.TextMeshPro>();

        // Shows earned over needed, e.g. "7/12". The indexer throws if stageNum has no bonus
        // entry, whereas UpdateStageInfo uses TryGetValue.
        this.m_textBonusStarValue.text = string.Format("{0}/{1}", StageManager.Instance.GetStageMapStarTier(stageNum), LogicDataManager.Instance.BonusStageDataStorage.BonusStageDataDict[stageNum].needStar);
        // Three slots, one per star child found below; the star tier is used as a count into this
        // array.
        this.m_starRateStars = new GameObject[3];

        m_starRateBack.SetActive(false);

        this.m_bonusStageAnimator = GetComponent<Animator>();

        this.m_colider.enabled = true;

        for (int i = 0; i < 3; i++)
        {
            this.m_starRateStars[i] = transform.FindChild(string.Format("StarRates/Stars/map_star02 ({0})", i)).gameObject;
            this.m_starRateStars[i].SetActive(false);
        }
    }

    public void UpdateStageInfo()
    {
        BonusStageData bonusStageData;
        // TryGetValue leaves bonusStageData null when there is no entry, and the null check below
        // then returns early.
        LogicDataManager.Instance.BonusStageDataStorage.BonusStageDataDict.TryGetValue(this.m_bonusStageNum, out bonusStageData);

        if (bonusStageData == null)
        {
            return;
        }

        // Playable once the last cleared stage reaches the bonus's endStage, e.g. endStage 20 with
        // last cleared 20 gives true.
        bool isPlayAble = bonusStageData.endStage <= ClientDataManager.Instance.LastClearedStage;
        bool isOpened = false;

        // Close is the default state; it is replaced by Idle only when both checks below pass.
        m_bonusStageAnimator.Play(AnimatorHash.Close);

        // Logic Check
        if (isPlayAble == true)
        {
            // The star check is consulted only for a playable bonus, so otherwise isOpened stays
            // false.
            isOpened = StageManager.Instance.CheckBonusStageStarRate(this.m_bonusStageNum);
        }

        // UI Check
        if (isOpened == true)
        {
            int starTier = ClientDataManager.Instance.GetStarTier(PlayType.StageTypeBonus, this.m_bonusStageNum);
            m_bonusStageAnimator.Play(AnimatorHash.Idle);
            m_starRateBack.gameObject.SetActive(starTier > 0);

            // Only switches stars on, so stars lit by an earlier call are not turned off here.
            for (int i = 0; i < starTier; i++)
            {
                m_starRateStars[i].SetActive(true);
            }
        }
    }

    public void PrePlaySetting()
    {
        m_bonusStageAnimator.Play(AnimatorHash.Close);
    }

    public void PlayOpenBonusAnimation()
    {
        m_bonusStageAnimator.Play(AnimatorHash.Open);
    }
}
