/*
 * Holds the data for a cell's top layer, a Fence or an UpperlayerWrap, along with the view object
 * it is linked to. Destroy plays the sound and the Destroy clip. When the clear condition needs
 * this kind, Destroy also flies a trail effect to the goal image and updates the goal once the
 * trail arrives. DecreaseLife lowers the count and, once linked, redraws the view.
 */
using UnityEngine;
using DG.Tweening;
using PelbeLor.Library;

public class TileWrapper 
{
    public int m_column;

    public int m_row;

    public TileKind m_kind;

    public TileColorInfo m_colorInfo;

    public int m_count;

    public GameObject m_linkedGameObject;

    /// <summary>
    /// Only a Fence counts here.
    /// </summary>
    public bool IsMoveFixer()
    {
        if (m_kind == TileKind.Fence)
        {
            return true;
        }

        return false;
    }

    public void Destroy(DestroyBy destroyBY = DestroyBy.Default)
    {
        // Without a linked object, nothing happens at all, and that includes the goal update.
        if (m_linkedGameObject == null)
        {
            return;
        }
        
        PlayDestroyFX();

        // The linked object must carry an Animator, otherwise GetComponent returns null here.
        m_linkedGameObject.GetComponent<Animator>().Play(AnimatorHash.Destroy);
        
        // 클리어 조건 골드 처리 부분.
        if (TMonoSingleton<GameManager>.Instance.m_clearConditionChecker.NeedThisTileKind(m_kind)
            && destroyBY != DestroyBy.SuperOrb)
        {
            // A SuperOrb destroy skips this whole path. A missing game UI gives Vector3.zero,
            // which the check below treats as having no goal.
            var uiGame = (UIGame) TMonoSingleton<UIManager>.Instance.GetUI(UIType.kGame);
            Vector3 targetPosition
                = uiGame == null ? Vector3.zero: uiGame.GetGoalImagePosition(m_kind, TileColorInfo.none);

            if (targetPosition != Vector3.zero)
            {
                var tileWrapperView = m_linkedGameObject.GetComponent<TileWrapperView>();
                // Random.Range on ints excludes its maximum, so x falls in 0..49 and y falls in
                // 536..585.
                var pivot = new Vector3(Random.Range(0, 50), 585 - Random.Range(0, 50), 0); // x 0~50 , y 585~535사이

                GameObject effect = TMonoSingleton<EffectManager>.Instance.ShowEffect(EffectType.TrailParticleAfterBlackhole, m_linkedGameObject.transform);
                // The effect takes 0.7 s, with InOutQuart easing, to follow a curve through the
                // random pivot to the goal image. The goal updates only when it arrives.
                effect.transform.DOPath(new[] {pivot, targetPosition}, 0.7f, PathType.CatmullRom, PathMode.Full3D)
                    .SetEase(Ease.InOutQuart).OnComplete(() =>
                    {
                        effect.SendMessage("Disable");
                        
                        // 목표 도달
                        uiGame.UpdateGameGoal(TileKind.none,TileColorInfo.none);

                        TMonoSingleton<EffectManager>.Instance.ShowEffect(
                            EffectType.GoalEffectAfterBlackhole, targetPosition);
                    });
            }
        }
    }

    /// <summary>
    /// Only an UpperlayerWrap with a positive count qualifies. For example, a count of 1 is true
    /// here, and after one DecreaseLife it becomes false.
    /// </summary>
    public bool HasMultiLife()
    {
        if (m_kind == TileKind.UpperlayerWrap && m_count > 0)
        {
            return true;
        }

        return false;
    }


    /// <summary>
    /// The count drops even before an object is linked, so a later Refresh draws the lowered count.
    /// </summary>
    public void DecreaseLife()
    {
        // Data 부분 변경
        m_count--;

        // Visual 부분 변경
        if (m_linkedGameObject == null)
        {
            // 오브젝트가 만들어지기 이전에는 lifeCount 변경 안함.
            return;
        }
        
        // The view's sprite is picked by count, so each hit changes the look of an UpperlayerWrap.
        TileWrapperView twv = m_linkedGameObject.GetComponent<TileWrapperView>();
        twv.m_count = m_count;
        twv.SetSprite(this);
        PlayDestroyFX();
    }

    /// <summary>
    /// Only a Fence plays a sound, BlockJail. An UpperlayerWrap and any other kind play nothing.
    /// </summary>
    void PlayDestroyFX()
    {
        if (m_kind == TileKind.UpperlayerWrap)
        {
        }
        else if (m_kind == TileKind.Fence)
        {
            TMonoSingleton<SoundManager>.Instance.PlayFX(SoundType.BlockJail, false);

        }
    }
}
