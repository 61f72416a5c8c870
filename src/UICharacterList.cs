/*
 * Pooled scroll list of character rows. It also ties each visible row's character models to the
 * list's own active state: enabling creates the models and refreshes the sprite mask, and
 * disabling removes them.
 */
using UnityEngine;
using PelbeLor;
using PelbeLor.Library;
using UnityEngine.UI;

public class UICharacterList : PooledScrollRect<UICharacterData, UICharacterItem>
{
	public Sprite[] GradeBackSprites;

	[SerializeField]
	private SpriteMask m_spriteMask;

	/// <summary>
	/// Refreshes the sprite mask over the rows. The combine screen calls this after each rebuild.
	/// </summary>
	public override void RefreshFucnction()
	{
		m_spriteMask.updateSprites();
	}

	public void UpdateSelect()
	{
		for (int i = 0; i < _activeElements.Count; i++)
		{
			_activeElements[i].UpdateSelect();
		}
	}

	public void UpdateCollect()
	{
		for (int i = 0; i < _activeElements.Count; i++)
		{
			_activeElements[i].UpdateCollect();
		}
	}

	protected override void OnEnable()
	{
		base.OnEnable();
		for (int i = 0; i < _activeElements.Count; i++)
		{
			_activeElements[i].CreateCharacterModel();
		}
		RefreshFucnction();
	}

	protected override void OnDisable()
	{
		base.OnDisable();
		for (int i = 0; i < _activeElements.Count; i++)
		{
			_activeElements[i].RemoveCharacterGameObject();
		}
	}
}
