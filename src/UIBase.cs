using System;
using UnityEngine;

/// <summary>
/// Base for every screen: a static closed event shared by all UIs, plus default show, active and
/// back-button behaviour.
/// </summary>
public abstract class UIBase : MonoBehaviour, IUI
{
	/// <summary>
	/// Static, so a handler gets closes from every UI, each with the UI that closed, and stays subscribed until it
	/// removes itself.
	/// </summary>
	public static event Action<IUI> ClosedEvent;

	protected bool m_isInitialized = false;

	protected void checkInitialize()
	{
		if( !m_isInitialized )
			Initialize();
	}

	public abstract void Initialize();
	public abstract void Dispose();

	public abstract void Open();
	public abstract void Close();

	protected void SendClosedEvent()
	{
		if( ClosedEvent != null )
		{
			ClosedEvent(this);
		}
	}

	public abstract UIType GetUIType();

	public virtual void Display( int type = 0 )
	{
		// Moving the view to the last sibling draws it above its siblings under the same parent.
		base.transform.SetSiblingIndex( base.transform.parent.childCount - 1 );

		if( !IsActive() )
			base.gameObject.SetActive( true );
	}

	public virtual bool IsActive()
	{
		return base.gameObject.activeSelf;
	}

	/// <summary>
	/// Returns true only when an open view was closed, so the caller knows the back press was used.
	/// </summary>
	public virtual bool OnBackPressed()
	{
		if( IsActive() )
		{
			Close();
			return true;
		}

		return false;
	}
}
