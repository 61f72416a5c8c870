/*
 * Implements a skill that grants extra moves. The start-of-stage and manual entry points run the
 * same sequence. It plays the use animation, background effect and sound, then waits. Next it
 * flies a trail effect from the character to the remaining-moves counter. Finally it adds
 * m_skillData.targetNum moves through GameManager. Activate also refreshes the skill gauge, goal
 * and star display once the moves are in.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using ElneFen.Data;
using DG.Tweening;
using UIManager_ = PelbeLor.Library.TMonoSingleton<UIManager>;
using EffectManager_ = PelbeLor.Library.TMonoSingleton<EffectManager>;
using SoundManager_ = PelbeLor.Library.TMonoSingleton<SoundManager>;
using GameManager_ = PelbeLor.Library.TMonoSingleton<GameManager>;

public class AddMove : Skill
{
    public AddMove(SkillData skillData) : base(skillData)
    {
    }

    public override AffectTo Target()
    {
        return AffectTo.Etc;
    }

    public override bool IsDestroySkill()
    {
        return false;
    }

    public override IEnumerator ActivateStartSkill()
    {
        GameManager_.Instance.PlayCharacterAnimation(AnimatorHash.Use);
        EffectManager_.Instance.ShowEffect(EffectType.SkillUseBackgroundEffect);
        SoundManager.Instance.PlayFX(SoundType.UISkillUsed);

        // Clears the Worry animation flag when the new total will exceed five. For example, 3
        // remaining plus targetNum 3 gives 6, so Worry is set to false. 2 plus 3 gives 5 and
        // leaves it unchanged.
        if (GameManager_.Instance.m_clearConditionChecker.m_remainMoves + m_skillData.targetNum > 5)
        {
            GameManager.Instance.SetCharacterAnimationBool(AnimatorHash.Worry, false);
        }
    
        yield return Yielders.WaitForSeconds(1.6500001f);

        var uiGame = (UIGame)UIManager.Instance.GetUI(UIType.kGame);
        var remainUIPosition = uiGame.GetRemainMovePos();
        
        var decoManager = GameObject.FindObjectOfType<DecorationManager>();
        GameObject effect = EffectManager.Instance.ShowEffect(
            EffectType.SkillTrailEffect, decoManager.CharacterTransform);

        // The trail takes 0.5 seconds to reach the counter. On arrival it spawns the target effect
        // at its own position and is switched off with a Disable message.
        effect.transform.DOMove(remainUIPosition, 0.5f)
            .OnComplete(() =>
            {
                EffectManager.Instance.ShowEffect(EffectType.SkillTargetEffect, effect.transform);
                effect.SendMessage("Disable");
            });

        SoundManager.Instance.PlayFX(SoundType.UISkillApplied);

        // This wait matches the 0.5-second tween, so the moves are added as the trail reaches the
        // counter.
        yield return Yielders.WaitForSeconds(0.5f);
        GameManager_.Instance.AddMove(m_skillData.targetNum);
    }
    
    public override IEnumerator Activate()
    {
        GameManager_.Instance.PlayCharacterAnimation(AnimatorHash.Use);

        EffectManager_.Instance.ShowEffect(EffectType.SkillUseBackgroundEffect);
        SoundManager_.Instance.PlayFX(SoundType.UISkillUsed);

        if (GameManager_.Instance.m_clearConditionChecker.m_remainMoves + m_skillData.targetNum > 5)
        {
            GameManager.Instance.SetCharacterAnimationBool(AnimatorHash.Worry, false);
        }

        yield return Yielders.WaitForSeconds(1.6500001f);

        var uiGame = (UIGame)UIManager.Instance.GetUI(UIType.kGame);
        var remainUIPosition = uiGame.GetRemainMovePos();

        var decoManager = GameObject.FindObjectOfType<DecorationManager>();
        GameObject effect = EffectManager.Instance.ShowEffect(
            EffectType.SkillTrailEffect, decoManager.CharacterTransform);

        effect.transform.DOMove(remainUIPosition, 0.5f)
            .OnComplete(() =>
            {
                EffectManager.Instance.ShowEffect(EffectType.SkillTargetEffect, effect.transform);
                effect.SendMessage("Disable");
            });

        SoundManager.Instance.PlayFX(SoundType.UISkillApplied);

        yield return Yielders.WaitForSeconds(0.5f);

        GameManager_.Instance.AddMove(m_skillData.targetNum);

        // Refreshes the skill gauge, goals and star rating after the move count has changed, so
        // they show the new total.
        if (uiGame != null)
        {
            uiGame.UpdateSkill(this);
            uiGame.UpdateGameGoal(TileKind.none, TileColorInfo.none);
            uiGame.UpdateStarRate();
        }
    }
}
