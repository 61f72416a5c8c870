/*
 * Base for animated popups. Open plays the open sound, registers with UIManager and activates the
 * object. ClosePopUp sets the close trigger and unregisters the popup unless the close leads into
 * another popup. OpenAnimationPopup disables touch and OpenAnimationEnd re-enables it, so the two
 * must be paired.
 */
using BPProtocol;
using PelbeLor.Library;
using UnityEngine;

public abstract class UIPopupBase : UIBase
{
	protected readonly int m_kCloseTriggerHashID = Animator.StringToHash("CloseTrigger");

	protected readonly int m_kPlayPopupHashID = Animator.StringToHash("PopUp_Drop");

	/// <summary>
	/// When false, aniEventDisableObject leaves the object active.
	/// </summary>
	protected bool m_disableWhenAnimationComplete = true;

	public override void Open()
	{
		TMonoSingleton<SoundManager>.Instance.PlayFX(SoundType.UIPopupOpened, false);
		TMonoSingleton<UIManager>.Instance.OpenPopUp(this);
		base.gameObject.SetActive(true);
	}

	public override void Close()
	{
	}

	public virtual void aniEventDisableObject()
	{
		if (this.m_disableWhenAnimationComplete)
		{
			base.gameObject.SetActive(false);
		}
	}

	public void ClosePopUp(Animator ani, bool forNextPopup = false, bool isSpecialCase = false)
	{
		TMonoSingleton<SoundManager>.Instance.PlayFX(SoundType.UIPopupClosed, false);
		if (ani != null)
		{
			ani.SetTrigger(this.m_kCloseTriggerHashID);
		}
		if (!forNextPopup)
		{
			if (isSpecialCase)
			{
				TMonoSingleton<UIManager>.Instance.ClosePopUp(this, true);
			}
			else
			{
				TMonoSingleton<UIManager>.Instance.ClosePopUp(this, false);
			}
			// UIManager drops the popup's entry from its history.
			SendClosedEvent();
		}
	}

	public void OpenAnimationPopup(Animator ani, int popupHashID)
	{
		TMonoSingleton<UIManager>.Instance.TouchDisable();
		// Clearing a pending close trigger keeps a leftover one from closing the popup as soon as
		// it reopens.
		ani.ResetTrigger(this.m_kCloseTriggerHashID);
		ani.Play(popupHashID);
	}

	public virtual void OpenAnimationEnd()
	{
		TMonoSingleton<UIManager>.Instance.TouchEnable();
	}
}
