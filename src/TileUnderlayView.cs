/*
 * Shows one underlay cell, a conveyor belt or a belt portal, with a base sprite and an animator
 * chosen from the underlay's kind, color and count. SetSprite fills the visuals and the mirroring.
 * Action and ActionReverse then play clips based on the kind and count fields, which the board
 * view copies in after SetSprite.
 */
using UnityEngine;
using PelbeLor.Library;

public class TileUnderlayView : MonoBehaviour
{
    /// <summary>
    /// The cell position, kind and count are read by Action and ActionReverse, not by SetSprite.
    /// </summary>
    public int m_row;
    public int m_column;
    public TileKind m_underlayKind;
    public int m_count;

    public SpriteRenderer m_baseSpriteRenderer;
    public SpriteRenderer m_overlaySpriteRenderer;
    public GameObject m_trailParticle;

    public Animator m_animator;
    
    public SpriteRenderer m_fakeTileOut;
    public SpriteRenderer m_fakeTileIn;



    /// <summary>
    /// This is also where an unassigned m_animator gets fetched, and Action and ActionReverse need
    /// that animator to be set.
    /// </summary>
    public void SetSprite(TileUnderlay underlay)
    {
        if (m_animator == null)
        {
            m_animator = GetComponent<Animator>();
        }

        // The sorting layer, particle and overlay are reset on every call, because pooled objects
        // come back with the state they had before.
        SetSortingLayer("Underlay");

        m_trailParticle.SetActive(false);

        m_overlaySpriteRenderer.gameObject.SetActive(false);

        // For kind none, only the base renderer is hidden. The animator controller stays whatever
        // it was before.
        if (underlay.m_kind == TileKind.none)
        {
            m_baseSpriteRenderer.gameObject.SetActive(false);
        }
        else if (underlay.m_kind == TileKind.ConveyorBeltPortal)
        {
            // For a portal, the base sprite always uses index 0, while the animator uses count %
            // 10. For example, a count of 12 gives index 2, which Action treats as up.
            m_baseSpriteRenderer.gameObject.SetActive(true);
            m_baseSpriteRenderer.sprite = TMonoSingleton<TileSpriteManager>.Instance.GetBaseSprite(underlay.m_kind, underlay.m_colorInfo, 0);
            // For a portal, the animator controller is chosen by count % 10, the same direction
            // value that Action and ActionReverse use.
            m_animator.runtimeAnimatorController = TMonoSingleton<TileAnimatorManager>.Instance.GetAnimator(underlay.m_kind, underlay.m_colorInfo, underlay.m_count % 10);
        }
        else
        {
            m_baseSpriteRenderer.gameObject.SetActive(true);
            m_baseSpriteRenderer.sprite = TMonoSingleton<TileSpriteManager>.Instance.GetBaseSprite(underlay.m_kind, underlay.m_colorInfo, underlay.m_count);
            m_animator.runtimeAnimatorController = TMonoSingleton<TileAnimatorManager>.Instance.GetAnimator(underlay.m_kind, underlay.m_colorInfo, underlay.m_count);
        }

        //벨트에서 방향 돌리면 애니메이션 돌린다.
        m_animator.gameObject.transform.localScale = Vector3.one;
        // The scale was reset to one just above, so a reused belt object drops any flip it had
        // before. Right (4 or 8) and any unlisted count keep that default.
        if (underlay.m_kind == TileKind.ConveyorBelt)
        {
            //Right
            if (underlay.m_count == 4 || underlay.m_count == 8)
            {
                
            }
            //Left
            else if (underlay.m_count == 5 || underlay.m_count == 9)
            {
                // A left belt mirrors the animator object horizontally. Right (4 or 8) keeps the
                // default scale.
                m_animator.gameObject.transform.localScale = new Vector3(-1, 1, 1);
            }
            //Up
            else if (underlay.m_count == 6 || underlay.m_count == 10)
            {
                // An up belt flips the animator object vertically.
                m_animator.gameObject.transform.localScale = new Vector3(1, -1, 1);
            }
            //Down
            else if (underlay.m_count == 7 || underlay.m_count == 11)
            {
                // A down belt flips it on both axes.
                m_animator.gameObject.transform.localScale = new Vector3(-1, -1, 1);
            }
        }
    }

    /// <summary>
    /// Only the base renderer's layer changes here. The overlay renderer keeps its own layer.
    /// </summary>
    public void SetSortingLayer(string sortingLayerName)
    {
        m_baseSpriteRenderer.sortingLayerName = sortingLayerName;
        m_baseSpriteRenderer.sortingLayerID = SortingLayer.NameToID(sortingLayerName);
    }

    /// <summary>
    /// Shows the trail particle. The next SetSprite call hides it again.
    /// </summary>
    public void TurnOnEffect()
    {
        m_trailParticle.SetActive(true);
    }

    /// <summary>
    /// For a belt, counts 0, 2, 4, 5, 6 and 7 play Action and every other count plays Action2. For
    /// a portal, the base layer plays a clip while animator layer 1 plays the move for the
    /// direction.
    /// </summary>
    public void Action()
    {
        if (m_underlayKind == TileKind.ConveyorBelt)
        {
            if (m_count == 0 || m_count == 2 || m_count == 4 || m_count == 5 ||
                m_count == 6 || m_count == 7)
            {
                m_animator.Play(AnimatorHash.Action);
            }
            else
            {
                m_animator.Play(AnimatorHash.Action2);
            }
        }
        else if (m_underlayKind == TileKind.ConveyorBeltPortal)
        {
            // For example, a count of 13 gives direction 3: Action2 plays, along with MoveToDown.
            // Directions above 3 play nothing.
            int direction = m_count % 10;
            if (direction == 0)
            {
                m_animator.Play(AnimatorHash.Action);
                m_animator.Play(AnimatorHash.MoveToRight,1);
            }
            else if (direction == 1)
            {
                m_animator.Play(AnimatorHash.Action2);
                m_animator.Play(AnimatorHash.MoveToLeft,1);
            }
            else if (direction == 2)
            {
                m_animator.Play(AnimatorHash.Action);
                m_animator.Play(AnimatorHash.MoveToUp,1);
            }
            else if (direction == 3)
            {
                m_animator.Play(AnimatorHash.Action2);
                m_animator.Play(AnimatorHash.MoveToDown,1);
            }
        }
    }

    /// <summary>
    /// Mirrors Action: every case plays the other base clip, and a portal plays the opposite move.
    /// For example, direction 0 plays Action2 with MoveToLeft instead of Action with MoveToRight.
    /// </summary>
    public void ActionReverse()
    {
        if (m_underlayKind == TileKind.ConveyorBelt)
        {
            if (m_count == 0 || m_count == 2 || m_count == 4 || m_count == 5 ||
                m_count == 6 || m_count == 7)
            {
                m_animator.Play(AnimatorHash.Action2);
            }
            else
            {
                m_animator.Play(AnimatorHash.Action);
            }
        }
        else if (m_underlayKind == TileKind.ConveyorBeltPortal)
        {
            int direction = m_count % 10;

            if (direction == 0)
            {
                m_animator.Play(AnimatorHash.Action2);
                m_animator.Play(AnimatorHash.MoveToLeft, 1);
            }
            else if (direction == 1)
            {
                m_animator.Play(AnimatorHash.Action);
                m_animator.Play(AnimatorHash.MoveToRight, 1);
            }
            else if (direction == 2)
            {
                m_animator.Play(AnimatorHash.Action2);
                m_animator.Play(AnimatorHash.MoveToDown, 1);
            }
            else if (direction == 3)
            {
                m_animator.Play(AnimatorHash.Action);
                m_animator.Play(AnimatorHash.MoveToUp, 1);
            }
            
        }
    }

    /// <summary>
    /// Sets only the sprites of the two fake tile renderers. Their visibility is left as it is.
    /// </summary>
    public void SetFakeSprite(Sprite moveOut, Sprite moveIn)
    {
        m_fakeTileOut.sprite = moveOut;
        m_fakeTileIn.sprite = moveIn;
    }
}
