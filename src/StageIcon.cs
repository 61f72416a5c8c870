/*
 * Shows one normal stage button on the map. Initialize names the object, caches its children,
 * stores the enabled and disabled sprites and hides the stars. UpdateStageInfo then sets the
 * collider, sprite, number color and lit stars from the player's max playable stage and star tier
 * for that stage. StageMap reuses icons by calling Initialize and then UpdateStageInfo again,
 * which is the order the code needs.
 */
using ElneFen.Logic;
using PelbeLor.Library;
using UnityEngine;

public class StageIcon : MonoBehaviour
{
    /// <summary>
    /// Also read by StageMap to decide whether the clouds cover the map.
    /// </summary>
    public int StageNumber;

    // Stage
    private SpriteRenderer m_stageSpriteRender;
    private TMPro.TextMeshPro m_stageTextMesh;
    private BoxCollider2D m_stageCollider;
    private Sprite m_enableIcon;
    private Sprite m_disableIcon;
    /// <summary>
    /// RGB written as 0–255 values scaled to Unity's 0–1 range.
    /// </summary>
    private static Color m_enableNumColor = new Color(123f / 255f, 64f / 255f, 0f / 255f);
    private static Color m_disableNumColor = new Color(100f / 255f, 100f / 255f, 100f / 255f);
    // Stars Object
    private GameObject[] m_starRateStars;
    private GameObject m_starRateBack;

    public void Initialize(int stageNum, Sprite enableIcon, Sprite disableIcon)
    {
        this.StageNumber = stageNum;
        this.gameObject.name = string.Format("Stage{0}", stageNum);

        this.m_stageSpriteRender = GetComponent<SpriteRenderer>();
        this.m_stageCollider = transform.FindChild("Colider").GetComponent<BoxCollider2D>();
        this.m_stageTextMesh = transform.FindChild("TextStage").GetComponent<TMPro.TextMeshPro>();

        this.m_enableIcon = enableIcon;
        this.m_disableIcon = disableIcon;

        this.m_starRateBack = transform.FindChild("StarRates/Back").gameObject;
        this.m_starRateStars = new GameObject[3];

        // Initialize is the only place that hides the back and the stars; UpdateStageInfo only
        // turns them on.
        this.m_starRateBack.SetActive(false);
        for (int i = 0; i < 3; i++)
        {
            this.m_starRateStars[i] = transform.FindChild(string.Format("StarRates/Stars/map_star02 ({0})", i)).gameObject;
            this.m_starRateStars[i].SetActive(false);
        }
    }

    public void UpdateStageInfo()
    {
        int starTier = 0;

        // E.g. with a max playable stage of 12, stages 1 through 12 are enabled and the rest are
        // greyed out and unclickable.
        bool isEnabled = this.StageNumber <= ClientDataManager.Instance.MaxPlayAbleStage;

        this.m_stageCollider.enabled = isEnabled;
        this.m_stageSpriteRender.sprite = isEnabled ? this.m_enableIcon : this.m_disableIcon;

        this.m_stageTextMesh.text = this.StageNumber.ToString();

        if (isEnabled == true)
        {
            this.m_stageTextMesh.color = m_enableNumColor;
        }
        else
        {
            this.m_stageTextMesh.color = m_disableNumColor;
        }

        if (isEnabled == true)
        {
            // Locked stages skip the star lookup and keep starTier 0.
            starTier = ClientDataManager.Instance.GetStarTier(BPProtocol.PlayType.StageTypeNormal, this.StageNumber);
            m_starRateBack.gameObject.SetActive(starTier > 0);

            for (int i = 0; i < starTier; i++)
            {
                m_starRateStars[i].SetActive(true);
            }
        }
    }
}
