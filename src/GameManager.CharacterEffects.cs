/*
 * GameManager helpers that set animator flags on the character and on tiles, and fire trail
 * effects from the character toward board objects. The file also holds the DestroyResult codes.
 * The trail helper only schedules tweens and returns at once; each trail disables itself half a
 * second later when it lands.
 */
using System.Collections.Generic;
using UnityEngine;
using ElneFen.Logic;
using BPProtocol;
using ElneFen.Data;
using DG.Tweening;
using LogicDataManager_ = PelbeLor.Library.TMonoSingleton<LogicDataManager>;
using UIManager_ = PelbeLor.Library.TMonoSingleton<UIManager>;

public partial class GameManager : PelbeLor.Library.TMonoSingleton<GameManager>
{
    public void SetCharacterAnimationBool(int animatorHash, bool value)
    {
        // Returns quietly when no character animator is assigned, so callers can set flags at any
        // time without their own null check.
        if (m_characterAnimator == null)
        {
            return;
        }

        m_characterAnimator.SetBool(animatorHash, value);
    }

    /// <summary>
    /// Sets one bool parameter on the Animator of each tile's linked object. Null tiles and tiles
    /// without a linked object are skipped. Each linked object is expected to carry an Animator
    /// component.
    /// </summary>
    private void SetAnimatorParamToTiles(List<Tile> tiles, int animatorHash, bool value)
    {
        foreach (var tile in tiles)
        {
            if (tile == null)
            {
                continue;
            }

            if (tile.m_linkedGameObject == null)
            {
                continue;
            }

            tile.m_linkedGameObject.GetComponent<Animator>().SetBool(animatorHash, value);
        }
    }

    /// <summary>
    /// The applied sound plays once per call, not once per trail. Each of the three lists is
    /// optional: a null list is skipped and an empty one spawns nothing.
    /// </summary>
    public void ShootCharacterToTiles(List<Tile> tiles, List<TileWrapper> wrapperTiles, List<TileUnderlay> underlayTiles)
    {
        PelbeLor.Library.TMonoSingleton<SoundManager>.Instance.PlayFX(SoundType.UISkillApplied);

        if (tiles != null)
        {
            foreach (var tile in tiles)
            {
                // Each trail starts at the character. Its own effect variable is captured by the
                // completion callback, so every trail disables only itself.
                DecorationManager decorationManager = GameObject.FindObjectOfType<DecorationManager>();
                GameObject effect = PelbeLor.Library.TMonoSingleton<EffectManager>.Instance.ShowEffect(
                    EffectType.SkillTrailEffect, decorationManager.CharacterTransform);

                effect.transform.DOMove(tile.m_linkedGameObject.transform.position, 0.5f)
                    .OnComplete(() =>
                    {
                        effect.SendMessage("Disable");
                    });
            }
        }

        if (wrapperTiles != null)
        {
            foreach (var wrapper in wrapperTiles)
            {
                DecorationManager decorationManager = GameObject.FindObjectOfType<DecorationManager>();
                GameObject effect = PelbeLor.Library.TMonoSingleton<EffectManager>.Instance.ShowEffect(
                    EffectType.SkillTrailEffect, decorationManager.CharacterTransform);

                effect.transform.DOMove(wrapper.m_linkedGameObject.transform.position, 0.5f)
                    .OnComplete(() =>
                    {
                        effect.SendMessage("Disable");
                    });
            }
        }

        if (underlayTiles != null)
        {
            foreach (var underlay in underlayTiles)
            {
                DecorationManager decorationManager = GameObject.FindObjectOfType<DecorationManager>();
                GameObject effect = PelbeLor.Library.TMonoSingleton<EffectManager>.Instance.ShowEffect(
                    EffectType.SkillTrailEffect, decorationManager.CharacterTransform);

                effect.transform.DOMove(underlay.m_linkedGameObject.transform.position, 0.5f)
                    .OnComplete(() =>
                    {
                        effect.SendMessage("Disable");
                    });
            }
        }
    }

    public enum DestroyResult
    {
        None = 0,
        Fail = 1,
        Success = 2,
        SuccessWithClearCondition = 3,
    }
}
