using UnityEngine;
using TMPro;

/// <summary>
/// One map section (15 stages) in the world map overview: its number, and a lock over it while the
/// player cannot play its first stage yet. Player and friend icons are placed over the sections by
/// UIMainState, at the X of the stage's slot on the section's road.
/// </summary>
public class UIWorldMapItem : MonoBehaviour
{
	private const int m_kStagesPerMap = 15;

	/// <summary>
	/// X of the 15 stage slots of a section, from its first stage to its last.
	/// </summary>
	public static float[] arrayPosX = new float[]
	{
		-150.0f, -100.0f, -50.0f, 0.0f, 50.0f, 100.0f, 150.0f, 100.0f,
		50.0f, 0.0f, -50.0f, -100.0f, -150.0f, -100.0f, -50.0f,
	};

	private TextMeshProUGUI m_textMapIndex;
	private GameObject m_lockGo;

	private void Awake()
	{
		m_textMapIndex = transform.Find("MapIndex").GetComponent<TextMeshProUGUI>();
		m_lockGo = transform.Find("Lock").gameObject;
	}

	/// <summary>
	/// mapIndex counts sections from 1: section n holds stages (n - 1) * 15 + 1 to n * 15.
	/// </summary>
	public void UpdateItemInfo(int mapIndex)
	{
		m_textMapIndex.text = mapIndex.ToString();

		int firstStage = (mapIndex - 1) * m_kStagesPerMap + 1;
		m_lockGo.SetActive(ClientDataManager.Instance.MaxPlayAbleStage < firstStage);
	}
}
