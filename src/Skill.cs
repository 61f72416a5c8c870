/*
 * Base class for all skills. It holds the skill's data row and a charge counter, and it decides
 * from the invoke type whether a skill may fire. It also provides empty defaults that subclasses
 * override for target selection and coroutines. Manual skills charge by matching tiles through
 * MatchProgress, fire once the count reaches tileNum, and pay it back through
 * DecreaseSkillResource. Turn and start skills fire on a percentage roll instead.
 */
using System.Collections;
using System.Collections.Generic;
using ElneFen.Data;
using UnityEngine;
using UiManager_ = PelbeLor.Library.TMonoSingleton<UIManager>;
using GameManager_ = PelbeLor.Library.TMonoSingleton<GameManager>;

public abstract class Skill
{
    protected SkillData m_skillData;

    /// <summary>
    /// Charge gathered from matches; MatchProgress caps it at tileNum.
    /// </summary>
    protected int m_currentCount;

    public abstract AffectTo Target();
    public abstract bool IsDestroySkill();

    public Skill(SkillData skillData)
    {
        m_skillData = skillData;
        m_currentCount = 0;
    }

    public int ID
    {
        get { return m_skillData.ID; }
    }

    public bool IsPassive
    {
        get
        {
            if (m_skillData.invokeType == InvokeType.turn)
            {
                return true;
            }

            return false;
        }
    }

    public bool IsStartSkill
    {
        get
        {
            if (m_skillData.invokeType == InvokeType.start)
            {
                return true;
            }

            return false;
        }
    }

    public bool IsActive
    {
        get { return m_skillData.invokeType == InvokeType.manual; }
    }

    public InvokeType InvokeType
    {
        get { return m_skillData.invokeType; }
    }

    public TileKind TargetTile
    {
        get { return m_skillData.targetTile; }
    }

    public TileColorInfo TargetTileColor
    {
        get { return m_skillData.targetColor; }
    }

    public virtual void MatchProgress(Tile matchedTile)
    {
        MatchProgress(matchedTile.m_kind, matchedTile.m_colorInfo, 1);
        var gameUI = (UIGame)UiManager_.Instance.GetUI(UIType.kGame);
        if (gameUI != null)
        {
            gameUI.UpdateSkill(GetProgress());
        }
    }

    public virtual void MatchProgress(TileKind matchedTileKind, TileColorInfo matchedTileColor, int count)
    {
        // No charge is added while the game is in the SkillProcessing state.
        if (GameManager.Instance.GameState == GameState.SkillProcessing)
        {
            return;
        }

        // A tile counts when its kind equals the charging kind. It also counts when the charging
        // kind is etc_allnormals and the tile is one of the three normal kinds. A random charging
        // color accepts any color. Example: with tileNum 10 and count 9, three matches give 12,
        // clamped to 10.
        if ((matchedTileKind == m_skillData.tileKind) ||
            (m_skillData.tileKind == TileKind.etc_allnormals &&
             (matchedTileKind == TileKind.normal
              || matchedTileKind == TileKind.normal_colorchanger
              || matchedTileKind == TileKind.normal_timebomb)))
        {
            if (m_skillData.tileColor != TileColorInfo.random && matchedTileColor != m_skillData.tileColor)
            {
                return;
            }

            m_currentCount += count;
            m_currentCount = Mathf.Min(m_skillData.tileNum, m_currentCount);
        }
    }

    public virtual void MatchProgress(List<Tile> matchedTiles)
    {
        for (var i = 0; i < matchedTiles.Count; ++i)
        {
            if (matchedTiles[i] == null)
            {
                continue;
            }

            MatchProgress(matchedTiles[i].m_kind, matchedTiles[i].m_colorInfo, 1);
        }

        var gameUI = (UIGame)UiManager_.Instance.GetUI(UIType.kGame);
        if (gameUI != null)
        {
            gameUI.UpdateSkill(GetProgress());
        }
    }

    public virtual bool CanActivate()
    {
        // One roll of 0–99 per call: with skillParam 30, rolls 0–29 pass, a 30 percent chance. A
        // skillParam of 0 never passes, and 100 or more always does.
        var rand = UnityEngine.Random.Range(0, 100);
        if (IsPassive == true)
        {
            if (rand < m_skillData.skillParam)
            {
                return true;
            }

            return false;
        }
        else if (IsActive == true)
        {
            // Manual skills ignore the roll and fire only when fully charged.
            if (m_currentCount >= m_skillData.tileNum)
            {
                return true;
            }

            return false;
        }
        else if (IsStartSkill == true)
        {
            if (rand < m_skillData.skillParam)
            {
                return true;
            }

            return false;
        }

        // Any other invoke type never activates.
        return false;
    }

    /// <summary>
    /// Default selection finds nothing: subclasses without their own target logic return false with
    /// all lists null.
    /// </summary>
    public virtual bool ActivateForAll(
        TileBoard tileBoard, out List<Tile> tileList, out List<TileWrapper> tileWrapper, out List<TileUnderlay> tileUnderlay)
    {
        tileList = null;
        tileWrapper = null;
        tileUnderlay = null;

        return false;
    }

    public virtual IEnumerator Activate()
    {
        yield return null;
    }

    public virtual void Reset()
    {
        m_currentCount = 0;
    }

    public virtual float GetProgress()
    {
        if (IsPassive)
        {
            return 0f;
        }

        // Avoids division by zero when no charge is required; passive skills also report 0.
        if (Mathf.Approximately(m_skillData.tileNum, 0))
        {
            return 0f;
        }

        return (float) m_currentCount / (float)m_skillData.tileNum;
    }
    
    public virtual IEnumerator ActivateStartSkill()
    {
        yield return null;
    }

    public void DecreaseSkillResource()
    {
        if (InvokeType == InvokeType.manual)
        {
            // Charge is capped at tileNum, so spending a full gauge returns it to 0. Other invoke
            // types spend nothing but still refresh the UI.
            m_currentCount -= m_skillData.tileNum;
        }

        var ingameScreen = (UIGame)UiManager_.Instance.GetUI(UIType.kGame);
        if (ingameScreen != null)
        {
            ingameScreen.UpdateSkill(this);
        }
    }
}
