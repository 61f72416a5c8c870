using UnityEngine;
using TMPro;
using PelbeLor.Library;

/// <summary>
/// Localized label: holds a StringBag key and shows its text in the current language on the
/// TextMeshProUGUI of the same object. Screens that copy a label's text read it with GetString.
/// </summary>
public class StringBagElement : MonoBehaviour
{
	[SerializeField]
	private string m_key = string.Empty;

	private void Start()
	{
		GetComponent<TextMeshProUGUI>().text = GetString();
	}

	/// <summary>
	/// The label's text in the current language.
	/// </summary>
	public string GetString()
	{
		return TMonoSingleton<LogicDataManager>.Instance.StringBagStorage.GetString(m_key);
	}
}
