/*
 * Drives the on-board view of one tile. SetSpriteFor reads a Tile's kind, color and count to
 * choose the base sprite, countdown, animator controller and effect children; a multi-tile kind
 * hands drawing to the MultiTile object instead. While the Rigidbody2D is non-kinematic on a stage
 * with portals, FixedUpdate caps the fall speed, stops the tile at its destination, and moves it
 * through In/Out portal pairs using droplines from PortalManager. SetDestinationPosition and
 * FindNextPortal must run before the fall, because FixedUpdate reads the fields they set. Position
 * snaps are stored and applied in LateUpdate, and HideSprite with Update hides renderers and
 * effects for a set time.
 */
using DG.Tweening;
using PelbeLor.Library;
using UnityEngine;

public class DefaultTileView : TileView
{
    /// <summary>
    /// Cap on downward speed: FixedUpdate clamps velocity.y when it is below this value, so a
    /// velocity of (0, -2500) becomes (0, -2000), with x kept.
    /// </summary>
    public const float MaximumSpeed = -2000;
    public const float InitSpeed = 1000;
    public SpriteRenderer m_baseSpriteRenderer;
    public SpriteRenderer m_overlaySpriteRenderer;
    public GameObject m_trailParticle;
    public GameObject m_colorChangerEffect;
    public TMPro.TextMeshPro m_countdownText;

    public GameObject m_ringIdleEffect;
    public GameObject m_bombmissileParticleEffect;
    public GameObject m_composeEffect;

    /// <summary>
    /// Fetched in Start. FixedUpdate reads isKinematic on every step, so the component must sit on
    /// the same GameObject.
    /// </summary>
    Rigidbody2D m_rigidbody2D;

    /// <summary>
    /// Set by FindNextPortal. True means an In portal lies on the dropline before the destination
    /// cell, and FixedUpdate then skips the landing check.
    /// </summary>
    private bool m_isNextPortalIncoming;
    private Vector3 nextPortalPos;
    private ProtoBufClientData.Portal nextPortal;
    private Vector3 m_destinationPostion;

    /// <summary>
    /// Makes IntoPortal play only once per portal approach; it is cleared again when the tile is
    /// moved to the Out portal.
    /// </summary>
    private bool m_isPortalAnimationPlayed;

    /// <summary>
    /// A snap requested during FixedUpdate is written by LateUpdate instead, together with
    /// m_lateUpdatePosition.
    /// </summary>
    private bool m_setPositionAtLateUpdate;
    private Vector3 m_lateUpdatePosition;

    /// <summary>
    /// Set by SetStartPosition. FixedUpdate switches the layer back to "Tile" once localPosition.y
    /// reaches startYPos or falls below it.
    /// </summary>
    private bool needSortingLayerChange;

    private float startYPos;


    private bool isHidingSprite;
    private float remainHideTime;

    /// <summary>
    /// Active states of the effect children, saved by HideSprite, so Update restores each one as it
    /// was instead of turning all of them on.
    /// </summary>
    private bool m_ringIdleEffectEnabled;
    private bool m_bombmissileParticleEffectEnabled;
    private bool m_composeEffectEnabled;

    private void Start()
    {
        m_rigidbody2D = GetComponent<Rigidbody2D>();
    }

    public override void Reset()
    {
        m_animator.Play(AnimatorHash.Idle);
    }

    /// <summary>
    /// Gets the Animator lazily, because this can run before anything else has set it. Animator
    /// calls are skipped while the object is inactive in the hierarchy. The method also resets the
    /// layer and hides the trail, countdown and color changer, so callers must turn on per-kind
    /// extras after calling it.
    /// </summary>
    public override void SetSprite(Sprite baseSprite)
    {
        if (m_animator == null)
        {
            m_animator = GetComponent<Animator>();
        }

        if (gameObject.activeInHierarchy)
        {
            m_animator.SetBool(AnimatorHash.Pressed, false);
            m_animator.Play(AnimatorHash.IdleColor, 1);
        }

        SetSortingLayer("Tile");
        m_trailParticle.SetActive(false);
        m_baseSpriteRenderer.sprite = baseSprite;

        if (m_countdownText != null)
        {
            m_countdownText.gameObject.SetActive(false);
        }

        if (m_colorChangerEffect != null)
        {
            m_colorChangerEffect.SetActive(false);
        }
    }

    /// <summary>
    /// A null overlay hides the overlay object and also turns off the compose highlight.
    /// </summary>
    public override void SetOverlay(Sprite overlaySprite)
    {
        m_overlaySpriteRenderer.sprite = overlaySprite;
        if (overlaySprite == null)
        {
            m_overlaySpriteRenderer.gameObject.SetActive(false);
            SetHighlight(false);
        }
        else
        {
            m_overlaySpriteRenderer.gameObject.SetActive(true);
        }
    }

    public override void SetHighlight(bool set)
    {
        if (m_composeEffect != null)
        {
            m_composeEffect.gameObject.SetActive(set);
        }
    }

    public override void SetSpriteFor(Tile tile)
    {
        // Clears any overlay left from the tile's previous kind. SetSprite is called before
        // SetCountdownText in the timebomb branch because SetSprite hides the countdown text.
        SetOverlay(null);

        if (tile.m_kind == TileKind.normal_timebomb)
        {
            Sprite sprite = TileSpriteManager.Instance.GetBaseSprite(tile.m_kind, tile.m_colorInfo);
            SetSprite(sprite);
            SetCountdownText(tile.m_count);
        }
        else if (tile.IsMultiTile())
        {
            MultiTile multiTile = null;

            // Multi-tile object shouldn't set any sprites to its children
            if (GameManager.Instance.m_multiTileDict.TryGetValue(tile.m_count, out multiTile) == false)
                return;

            multiTile.Initialize(tile.m_kind);
            // The MultiTile object draws the whole shape, so this view's own base sprite is
            // cleared.
            SetSprite(null);
        }
        else
        {
            Sprite sprite = TileSpriteManager.Instance.GetBaseSprite(tile.m_kind, tile.m_colorInfo, tile.m_count);
            SetSprite(sprite);
        }

        // Set animation
        m_animator.runtimeAnimatorController = TileAnimatorManager.Instance.GetAnimator(tile.m_kind, tile.m_colorInfo, tile.m_count);
        m_animator.SetBool(AnimatorHash.Clear, false);

        AdditionalChildGameObjectSetting(tile);
    }

    /// <summary>
    /// Only the last branch switches both effects off. A special kind turns on the missile effect
    /// and switches the ring effect off; a drop object does the reverse.
    /// </summary>
    private void AdditionalChildGameObjectSetting(Tile tile)
    {
        if (tile.m_kind == TileKind.DropObject)
        {
            if (m_bombmissileParticleEffect != null) m_bombmissileParticleEffect.SetActive(false);
            if (m_ringIdleEffect != null)
            {
                m_ringIdleEffect.SetActive(true);
                // Starts the ring animation at a random normalized time between 0 and 1, so
                // separate drop objects do not animate in step.
                m_ringIdleEffect.GetComponent<Animator>().Play(0, -1, UnityEngine.Random.value);
            }
        }
        else if (tile.m_kind == TileKind.special_horizontal)
        {
            if (m_ringIdleEffect != null) m_ringIdleEffect.SetActive(false);
            if (m_bombmissileParticleEffect != null)
            {
                m_bombmissileParticleEffect.SetActive(true);
                m_bombmissileParticleEffect.transform.localPosition = new Vector3(-40, 0);
            }
        }
        else if (tile.m_kind == TileKind.special_vertical)
        {
            if (m_ringIdleEffect != null) m_ringIdleEffect.SetActive(false);
            if (m_bombmissileParticleEffect != null)
            {
                m_bombmissileParticleEffect.SetActive(true);
                m_bombmissileParticleEffect.transform.localPosition = new Vector3(0, -38);
            }
        }
        else if (tile.m_kind == TileKind.special_bomb)
        {
            if (m_ringIdleEffect != null) m_ringIdleEffect.SetActive(false);
            if (m_bombmissileParticleEffect != null)
            {
                m_bombmissileParticleEffect.SetActive(true);
                m_bombmissileParticleEffect.transform.localPosition = new Vector3(31, 31);
            }
        }
        else
        {
            if (m_ringIdleEffect != null)
            {
                m_ringIdleEffect.SetActive(false);
            }

            if (m_bombmissileParticleEffect != null)
            {
                m_bombmissileParticleEffect.SetActive(false);
            }
        }
    }

    public override void SetSortingLayer(string sortingLayerName)
    {
        // Both the name and the ID are written on each renderer, and the base and overlay always
        // share one layer.
        m_baseSpriteRenderer.sortingLayerName = sortingLayerName;
        m_baseSpriteRenderer.sortingLayerID = SortingLayer.NameToID(sortingLayerName);

        m_overlaySpriteRenderer.sortingLayerName = sortingLayerName;
        m_overlaySpriteRenderer.sortingLayerID = SortingLayer.NameToID(sortingLayerName);
    }

    public override void TurnOnEffect()
    {
        m_trailParticle.SetActive(true);
    }

    public override void SetDestinationPosition()
    {
        // Converts the view's row and column into a local position using the current stage size.
        // FixedUpdate then compares this position with the tile's position to decide when it has
        // landed.
        m_destinationPostion = TileUtility.RowColumnToPosition(
            GameManager.Instance.CurrentStageRow,
            GameManager.Instance.CurrentStageColumn,
            GameManager.Instance.CurrentStageWidth,
            GameManager.Instance.CurrentStageHeight,
            row,
            column);
    }

    /// <summary>
    /// Uses the stored dropline that holds the current cell, starting from that cell's index; with
    /// none, it uses foundDropline from index 0. The scan stops at the destination cell without a
    /// portal, or at the first cell flagged In. For example, on [(0,2), (1,2 In), (2,2)] from (0,2)
    /// to (2,2), index 1 sets nextPortalPos to the position of (1,2).
    /// </summary>
    public override void FindNextPortal(int currentRow, int currentColumn, int destRow, int destColumn, System.Collections.Generic.List<RowColumn> foundDropline)
    {
        // find a dropline for this tile
        var dropline = GameManager.Instance.PortalManager.FindDropLine(currentRow, currentColumn);
        int currentIndex = 0;

        if (dropline == null)
        {
            dropline = foundDropline;
        }
        else
        {
            currentIndex = dropline.FindIndex(rc => rc.row == currentRow && rc.column == currentColumn);
        }

        // Cleared before the scan so a portal found by an earlier call cannot remain when the new
        // path reaches the destination first.
        m_isNextPortalIncoming = false;
        for (int i = currentIndex; i < dropline.Count; ++i)
        {
            if (dropline[i].row == destRow)
            {
                if (dropline[i].column == destColumn)
                {
                    break;
                }
            }

            if (dropline[i].hasPortalType == ProtoBufClientData.Portal.Type.In)
            {
                m_isNextPortalIncoming = true;
                nextPortalPos = TileUtility.RowColumnToPosition(
                    GameManager.Instance.CurrentStageRow,
                    GameManager.Instance.CurrentStageColumn,
                    GameManager.Instance.CurrentStageWidth,
                    GameManager.Instance.CurrentStageHeight,
                    dropline[i].row,
                    dropline[i].column);

                nextPortal = GameManager.Instance.PortalManager.FindPortal(dropline[i].row, dropline[i].column, ProtoBufClientData.Portal.Type.In);
                break;
            }
        }
    }


    private void LateUpdate()
    {
        // Runs after physics and animation for the frame, so this write is the position that
        // stays; the flag makes it apply only once.
        if (m_setPositionAtLateUpdate)
        {
            this.transform.localPosition = m_lateUpdatePosition;
            m_setPositionAtLateUpdate = false;
        }
    }

    private void FixedUpdate()
    {
        // A kinematic body is either resting or has landed, so nothing here applies. A landing
        // also sets this flag, which stops the processing for the following steps.
        if (m_rigidbody2D.isKinematic)
        {
            return;
        }


        if (GameManager.Instance.CurrentStage.HasPortal())
        {
            if (needSortingLayerChange == true)
            {
                if (transform.localPosition.y <= startYPos)
                {
                    SetSortingLayer("Tile");
                    needSortingLayerChange = false;
                }
            }

            // check current speed
            if (m_rigidbody2D.velocity.y < MaximumSpeed)
            {
                m_rigidbody2D.velocity = new Vector3(m_rigidbody2D.velocity.x, MaximumSpeed);
            }

            // Destination is dropped line
            if (m_isNextPortalIncoming == false)
            {
                // Landing needs x equal to the destination within Mathf.Approximately and y below
                // it. The tile then stops, becomes kinematic and is snapped exactly onto the cell
                // in LateUpdate. The return skips the portal checks for this step.
                if (Mathf.Approximately(transform.localPosition.x, m_destinationPostion.x))
                {
                    if (transform.localPosition.y < m_destinationPostion.y)
                    {
                        // Trigger animation
                        m_rigidbody2D.velocity = Vector3.zero;
                        m_rigidbody2D.isKinematic = true;
                        m_setPositionAtLateUpdate = true;
                        m_lateUpdatePosition = m_destinationPostion;

                        var animator = GetComponent<Animator>();
                        animator.Play(AnimatorHash.tiyong);
                        return;
                    }
                }
            }
            // Destination is into portal
            if (m_isPortalAnimationPlayed == false && m_isNextPortalIncoming == true)
            {
                // IntoPortal starts when the tile is within 75 units above the portal cell, and
                // only once per approach.
                if (Mathf.Approximately(transform.localPosition.x, nextPortalPos.x))
                {
                    if (transform.localPosition.y < nextPortalPos.y + 75f)
                    {
                        // Trigger animation
                        m_isPortalAnimationPlayed = true;

                        var animator = GetComponent<Animator>();
                        animator.Play(AnimatorHash.IntoPortal);
                        SoundManager.Instance.PlayFX(SoundType.BlockPortal, false);
                    }
                }
            }
            if (m_isNextPortalIncoming == true)
            {
                if (Mathf.Approximately(transform.localPosition.x, nextPortalPos.x))
                {
                    // Once the tile is more than 25 units below the In cell, it moves on: the
                    // linked Out portal is found, and the next portal is searched for from the Out
                    // cell toward the view's own row and column. null is passed, so the Out cell
                    // must lie on a stored dropline. The tile is then placed 50 units above the
                    // Out cell while its velocity is kept.
                    if (transform.localPosition.y < nextPortalPos.y - 25f)
                    {
                        // find linkin portal
                        var outPortal = GameManager.Instance.PortalManager.FindLinkinPortal(nextPortal);

                        Vector3 outPortalPosition = TileUtility.RowColumnToPosition(
                            GameManager.Instance.CurrentStageRow,
                            GameManager.Instance.CurrentStageColumn,
                            GameManager.Instance.CurrentStageWidth,
                            GameManager.Instance.CurrentStageHeight,
                            outPortal.Row,
                            outPortal.Column);

                        // find next portal
                        FindNextPortal(outPortal.Row, outPortal.Column, row, column, null);

                        m_setPositionAtLateUpdate = true;
                        m_lateUpdatePosition = new Vector3(outPortalPosition.x, outPortalPosition.y + 50f);

                        // trigger animation
                        var animator = GetComponent<Animator>();
                        animator.Play(AnimatorHash.OutFromPortal);

                        // Cleared so the next In portal on the new path can trigger IntoPortal
                        // again.
                        m_isPortalAnimationPlayed = false;
                    }
                }
            }
        }

    }
    public override void ShowPinkBoom()
    {
        m_colorChangerEffect.SetActive(true);
    }

    public override void SetCountdownText(int count, TileColorInfo color = TileColorInfo.none)
    {
        // A view without countdown text ignores the call. Otherwise the text is shown and set to
        // the count, and the color argument is not read here.
        if (m_countdownText == null)
        {
            return;
        }

        m_countdownText.gameObject.SetActive(true);
        m_countdownText.text = count.ToString();
    }

    public override void SetStartPosition(float y)
    {
        // Called with the spawn height; until the tile falls back to this y, it stays on whatever
        // layer the caller set.
        needSortingLayerChange = true;
        startYPos = y;
    }

    /// <summary>
    /// Disables both renderers and saves, then disables, the three effect children; Update reverses
    /// this after the given duration. A second call while hidden saves the already-hidden states,
    /// so those effects stay off when time runs out.
    /// </summary>
    public void HideSprite(float duration)
    {
        isHidingSprite = true;
        remainHideTime = duration;
        m_baseSpriteRenderer.enabled = false;
        m_overlaySpriteRenderer.enabled = false;

        m_ringIdleEffectEnabled = m_ringIdleEffect.activeSelf;
        m_ringIdleEffect.SetActive(false);

        m_bombmissileParticleEffectEnabled = m_bombmissileParticleEffect.activeSelf;
        m_bombmissileParticleEffect.SetActive(false);

        m_composeEffectEnabled = m_composeEffect.activeSelf;
        m_composeEffect.SetActive(false);
    }

    private void Update()
    {
        if (isHidingSprite)
        {
            // The timer counts down by frame time. A duration of zero or less restores everything
            // on the next Update.
            remainHideTime -= Time.deltaTime;

            if (remainHideTime <= 0)
            {
                isHidingSprite = false;
                m_baseSpriteRenderer.enabled = true;
                m_overlaySpriteRenderer.enabled = true;

                m_ringIdleEffect.SetActive(m_ringIdleEffectEnabled);
                m_bombmissileParticleEffect.SetActive(m_bombmissileParticleEffectEnabled);
                m_composeEffect.SetActive(m_composeEffectEnabled);
            }
        }
    }

    public void SetColor(Color color)
    {
        // Only the base renderer is tinted; the overlay keeps its own color.
        m_baseSpriteRenderer.color = color;
    }
}
