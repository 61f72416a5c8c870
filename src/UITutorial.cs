/*
 * Drives a tutorial overlay on top of the game UI. Initialize caches child objects by path, and
 * every other method uses those references, so it must run first. Open shows the screen with a
 * dimming background, and SetArrow and SetTutorialUI then place the pointer and text panel for a
 * step. DisableTutorialTouch blocks input with a transparent layer and can fade the dim background
 * out. A color tutorial flag set by setColorTutorial is used by the next Open only.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class UITutorial : UIBase
{
	const float m_kDislabeTextPanelPos = 9999;
	Transform m_tutorialOverUITrnasform;
	Transform m_TextPanel;
	private TextMeshProUGUI m_textDescription;
	private Image m_CharacterImage;
	private Image m_touchDisableBlackBack;
	private GameObject m_alphaDisableTouchBack;
	private Transform m_arrowTransform;
	private Transform m_FingerTransform;
	private bool m_isColorTutorial;

	public override void Initialize()
	{
		// Paths are relative to this object, so renaming or moving a child in the prefab breaks
		// these lookups.
		m_tutorialOverUITrnasform = transform.FindChild("OverUI");
		m_TextPanel = transform.FindChild("TextPanel");
		m_CharacterImage = transform.FindChild("TextPanel/PanelBack/BgGroup/CharcterImage").GetComponent<Image>();
		m_touchDisableBlackBack = transform.FindChild("PopUpTouchDisableBackground").GetComponent<Image>();

		m_textDescription = transform.FindChild("TextPanel/PanelBack/BgGroup/Text").GetComponent<TextMeshProUGUI>();
		m_alphaDisableTouchBack = transform.FindChild("AlphaTouchDisabled").gameObject;

		m_arrowTransform = transform.FindChild("Arrow");
		m_FingerTransform = transform.FindChild("Finger");
		m_TextPanel.gameObject.SetActive(false);
	}


	public override void Close()
	{
		gameObject.SetActive(false);
		// UIManager drops the entry Open gave each step from its history.
		SendClosedEvent();
	}

	public override void Open()
	{
		gameObject.SetActive( true );
		m_arrowTransform.gameObject.SetActive(false);
		m_FingerTransform.gameObject.SetActive(false);
		// The fade runs only when the background is hidden, so calling Open again on a later step
		// does not flash it back to transparent. Alpha is zeroed before activation so it ramps
		// from 0 to 1 over 0.2 seconds.
		if(m_touchDisableBlackBack.gameObject.activeSelf == false)
		{
			m_touchDisableBlackBack.canvasRenderer.SetAlpha(0);
			m_touchDisableBlackBack.gameObject.SetActive(true);
			m_touchDisableBlackBack.CrossFadeAlpha(1, 0.2f, false);
		}
		
		m_alphaDisableTouchBack.SetActive(false);
		if(m_isColorTutorial)
		{
			UIGame uiGame = (UIGame)UIManager.Instance.GetUI(UIType.kGame);
			if(uiGame != null)
				uiGame.SetActiveDummy(true);
			// Clearing the flag means one setColorTutorial(true) activates the game dummy for a
			// single Open.
			m_isColorTutorial = false;
		}
	}

	public override bool OnBackPressed()
	{
		if( gameObject.activeSelf )
			return true;

		return false;
	}
	
	public void setColorTutorial(bool isColorTutorial)
	{
		m_isColorTutorial = isColorTutorial;
	}

	public override void Dispose()
	{
	}

	public void SetOverUI(GameObject go)
	{
		go.transform.SetParent(m_tutorialOverUITrnasform);
	}

	public void DisableTutorialTouch(bool isEnable, bool isDisableBalckBack = false)
	{
		if(isDisableBalckBack)
		{
			m_TextPanel.gameObject.SetActive(false);
			// The text panel hides at once, while the background fades out over the coroutine.
			StartCoroutine(CloseTouchDisableBlackBack());
		}
		
		m_alphaDisableTouchBack.SetActive(true);
		m_arrowTransform.gameObject.SetActive(false);
		m_FingerTransform.gameObject.SetActive(false);
	}

	IEnumerator CloseTouchDisableBlackBack()
	{
		m_touchDisableBlackBack.CrossFadeAlpha(0, 0.2f, false);
		// The wait matches the 0.2 second fade, so the object is deactivated only after it is
		// fully transparent.
		yield return Yielders.WaitForSeconds(0.2f);
		m_touchDisableBlackBack.gameObject.SetActive(false);
	}

	public override UIType GetUIType()
	{
		return UIType.kTutorial;
	}

	public void SetArrow(Vector3 pos, Tutorial.ArrowDirection aType, int spriteID)
	{
		// An ID of 1 shows the arrow and 2 the finger. Any other value shows neither, but both are
		// still moved below.
		if(spriteID == 1)
			m_arrowTransform.gameObject.SetActive(true);
		else if(spriteID == 2)
			m_FingerTransform.gameObject.SetActive(true);

		m_arrowTransform.position = pos;
		switch( aType )
		{
		case Tutorial.ArrowDirection.kDown:
			m_arrowTransform.localRotation = Quaternion.Euler(0, 0, 90);
			break;
		case Tutorial.ArrowDirection.kUp:
			m_arrowTransform.localRotation = Quaternion.Euler(0, 0, -90);
			break;
		case Tutorial.ArrowDirection.kLeft:
			m_arrowTransform.localRotation = Quaternion.Euler(0, 0, 0);
			break;
		case Tutorial.ArrowDirection.kRight:
			m_arrowTransform.localRotation = Quaternion.Euler(0, 0, 180);
			break;
		case Tutorial.ArrowDirection.kBlock:
			m_arrowTransform.localRotation = Quaternion.Euler(0, 0, -45);
			break;
		}
		// The finger copies the arrow's pose. For example, kUp leaves both at -90 degrees
		// whichever one is visible.
		m_FingerTransform.position = m_arrowTransform.position;
		m_FingerTransform.localRotation = m_arrowTransform.localRotation;
	}

	public void SetTutorialUI(BPClient.Logic.TutorialData tData)
	{
		// A position of 0 hides the panel. A value such as 300 anchors it at (0, 300) and loads
		// its description string.
		if(tData.TextPanelPos != 0)
		{
			Vector3 pos = Vector3.zero;
			pos.y = tData.TextPanelPos;
			m_TextPanel.GetComponent<RectTransform>().anchoredPosition = pos;
			m_TextPanel.gameObject.SetActive(true);
			m_textDescription.text = LogicDataManager.Instance.StringBagStorage.GetString(tData.DescriptionID);
		}
		else
		{
			m_TextPanel.gameObject.SetActive(false);
		}
	}
}
