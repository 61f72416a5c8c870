using UnityEngine;
using TMPro;
using PelbeLor.Library;

/// <summary>
/// End-of-stage popup, opened by GameManager once the clear or failure has been reported: stage,
/// score and the stars earned. Ok leaves for the map, through the ranking-up screen when the
/// clear moved the player up (UIRankingUp goes on to the map when closed); Retry opens the stage
/// popup again, whose play restarts the stage.
/// </summary>
public class UIResultPopUp : UIPopupBase
{
	private const int m_kStarRateMax = 3;

	private Animator m_animator;

	private TextMeshProUGUI m_textStageLevel;
	private TextMeshProUGUI m_textScore;
	private GameObject m_clearGo;
	private GameObject m_failGo;
	private GameObject[] m_starRateObj;

	/// <summary>
	/// Only the first button press counts, so a second tap during the close animation cannot run
	/// two exits.
	/// </summary>
	private bool m_alreadyButtonPressed;

	public override void Initialize()
	{
		m_animator = GetComponent<Animator>();

		m_textStageLevel = transform.Find("StageLevel").GetComponent<TextMeshProUGUI>();
		m_textScore = transform.Find("Score").GetComponent<TextMeshProUGUI>();
		m_clearGo = transform.Find("Clear").gameObject;
		m_failGo = transform.Find("Fail").gameObject;

		m_starRateObj = new GameObject[m_kStarRateMax];
		for (int i = 0; i < m_kStarRateMax; i++)
		{
			m_starRateObj[i] = transform.Find("StarBack/Star" + i).gameObject;
		}
	}

	public override void Dispose()
	{
	}

	public override UIType GetUIType()
	{
		return UIType.kPopUpResult;
	}

	public override void Open()
	{
		base.Open();
		OpenAnimationPopup(m_animator, m_kPlayPopupHashID);
		m_alreadyButtonPressed = false;

		setResultInfo();
	}

	public override void Close()
	{
		ClosePopUp(m_animator);
	}

	/// <summary>
	/// The clear tutorial of the stage shows over the result of a clear once it is up, as the start
	/// tutorial shows once the goal popup is gone.
	/// </summary>
	public override void OpenAnimationEnd()
	{
		base.OpenAnimationEnd();

		if (TMonoSingleton<GameManager>.Instance.GameState == GameState.Clear &&
			TutorialMananger.Instance.CheckTutorial(TMonoSingleton<StageManager>.Instance.CurrentStageNum, Tutorial.CheckType.kGameClear))
		{
			TutorialMananger.Instance.ShowTutorial(false);
		}
	}

	/// <summary>
	/// Back works as Ok while the popup is shown.
	/// </summary>
	public override bool OnBackPressed()
	{
		if (gameObject.activeSelf)
		{
			OnClickOk();
			return true;
		}

		return false;
	}

	/// <summary>
	/// A failed stage shows no stars, whatever score it reached.
	/// </summary>
	private void setResultInfo()
	{
		bool isClear = TMonoSingleton<GameManager>.Instance.GameState == GameState.Clear;
		StageManager stageManager = TMonoSingleton<StageManager>.Instance;

		m_textStageLevel.text = string.Format(stageManager.GetPlayTypeString(stageManager.CurrentStageType), stageManager.CurrentStageNum);
		m_textScore.text = string.Format("{0:N0}", TMonoSingleton<GameManager>.Instance.CurrentScore);

		m_clearGo.SetActive(isClear);
		m_failGo.SetActive(!isClear);

		int starRate = isClear ? TMonoSingleton<GameManager>.Instance.CurrentStarRate : 0;
		for (int i = 0; i < m_kStarRateMax; i++)
		{
			m_starRateObj[i].SetActive(i < starRate);
		}
	}

	public void OnClickOk()
	{
		if (m_alreadyButtonPressed)
			return;

		m_alreadyButtonPressed = true;
		TMonoSingleton<SoundManager>.Instance.PlayFX(SoundType.UIButtonTouched);
		Close();

		// A stage played from the level editor goes back to the editor.
		if (TMonoSingleton<EditorStageDataManager>.Instance != null)
		{
			TMonoSingleton<UIManager>.Instance.ClearPopUpList();
			Application.LoadLevelAsync("StageEditor");
			return;
		}

		if (ClientDataManager.Instance.IsRankingUp || ClientDataManager.Instance.IsBeatLevel)
		{
			TMonoSingleton<UIManager>.Instance.Open(UIType.kRankingUp);
			return;
		}

		TMonoSingleton<SceneManager>.Instance.ChangeScene(SceneType.kMain);
	}

	public void OnClickRetry()
	{
		if (m_alreadyButtonPressed)
			return;

		m_alreadyButtonPressed = true;
		TMonoSingleton<SoundManager>.Instance.PlayFX(SoundType.UIButtonTouched);
		Close();

		TMonoSingleton<UIManager>.Instance.Open(UIType.kStagePopup);
	}
}
