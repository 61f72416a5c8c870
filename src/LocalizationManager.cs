using System.Collections.Generic;
using PelbeLor.Library;
using UnityEngine;

/// <summary>
/// Keeps the font asset of the current language. Korean, Japanese and the two Chinese scripts
/// have their own fonts; the Latin and Cyrillic languages share the "cn" font, which covers
/// them too (as AssetBundleDownLoader.SetFontAssetVariant maps "en" to "cn").
/// </summary>
public class LocalizationManager : TMonoSingleton<LocalizationManager>
{
	private const string m_kFontAssetPath = "Fonts/FontAsset_{0}";

	private Dictionary<SupportLanguage, string> m_fontVariantDict;

	private Object m_fontAsset;

	public override void Initialize()
	{
		m_fontVariantDict = new Dictionary<SupportLanguage, string>();
		m_fontVariantDict.Add(SupportLanguage.kKorean, "kr");
		m_fontVariantDict.Add(SupportLanguage.kJapanese, "jp");
		m_fontVariantDict.Add(SupportLanguage.kChineseSC, "cn");
		m_fontVariantDict.Add(SupportLanguage.kChineseTC, "tw");
	}

	public override void Destroy()
	{
	}

	/// <summary>
	/// Loads the font asset for the language, replacing the one before.
	/// </summary>
	public void LoadFontAsset(SupportLanguage language)
	{
		string variant;
		if (m_fontVariantDict.TryGetValue(language, out variant) == false)
		{
			variant = "cn";
		}

		m_fontAsset = Resources.Load(string.Format(m_kFontAssetPath, variant));
	}
}
