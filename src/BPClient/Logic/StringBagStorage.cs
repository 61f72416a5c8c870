/*
 * Holds the localized strings for one language at a time. The constructor maps each supported
 * language to its StringBag file and picks a starting language, from the saved preference or, on
 * first run, from the device language. ChangeLanguage then loads that file, saves the choice and
 * loads the matching fonts. Load(PList) stores each string under the hash code of its key, and
 * GetString looks keys up the same way.
 */
using UnityEngine;
using System.Collections.Generic;
using ElneFen.Data;
using ElneFen.Logic;
using PelbeLor.Library;

namespace BPClient.Logic
{
	/// <summary>
	/// 데이터 파일 로더
	/// 언어에 따른 문서 데이터
	/// </summary>
	public class StringBagStorage : LogicDataStorageBase
	{
		/// <summary>
		/// Static and read only by the constructor, so it must be set before a StringBagStorage is
		/// created to affect the starting language.
		/// </summary>
		public static bool IsJapanLanguageEnabled = false;
		public const string m_kLanguageString = "StringBagLanguage";
		
		Dictionary<SupportLanguage, string> m_plistFileName;

		
		Dictionary<int, string> m_stringBag;
		Dictionary<int, string> m_baseBag;

		readonly SupportLanguage m_baseLanguage = SupportLanguage.kEnglish;
		SupportLanguage m_currentLanguage = SupportLanguage.kEnglish;

		string m_path;
		/// <summary>
		/// Set only in the constructor, when no language is saved, the device is Japanese and
		/// Japanese is disabled, so English was chosen instead.
		/// </summary>
		public bool TempSorryEnable = false;


		public SupportLanguage CurrentLanguage
		{
			get
			{
				return m_currentLanguage;
			}
		}
		public StringBagStorage(string path)
		{
			m_path = path;
			m_plistFileName = new Dictionary<SupportLanguage, string>();
			m_plistFileName.Add(SupportLanguage.kEnglish, "StringBag_en");
			m_plistFileName.Add(SupportLanguage.kKorean, "StringBag_kr");
			m_plistFileName.Add(SupportLanguage.kJapanese, "StringBag_jp");
			m_plistFileName.Add(SupportLanguage.kChineseSC, "StringBag_cn");
			m_plistFileName.Add(SupportLanguage.kChineseTC, "StringBag_tw");
			m_plistFileName.Add(SupportLanguage.kSpanish, "StringBag_es");
			m_plistFileName.Add(SupportLanguage.kBrazilPortuguese, "StringBag_br");
			m_plistFileName.Add(SupportLanguage.kFrench, "StringBag_fr");
			m_plistFileName.Add(SupportLanguage.kGerman, "StringBag_de");
			m_plistFileName.Add(SupportLanguage.kRussian, "StringBag_ru");

			SupportLanguage defaultLanguage = m_baseLanguage;

			if(PlayerPrefs.HasKey(m_kLanguageString))
			{
				defaultLanguage = (SupportLanguage)PlayerPrefs.GetInt(m_kLanguageString);
				//영어인데 처음실행인 경우
				if(Application.systemLanguage == SystemLanguage.Japanese 
				   && defaultLanguage != SupportLanguage.kJapanese && IsJapanLanguageEnabled == true)
				{
					// A saved non-Japanese choice is switched to Japanese only once: the
					// AutoJapaneseSetting flag is set here and also when Japanese is picked on
					// first run, so later launches keep the saved language.
					int checkValue = PlayerPrefs.GetInt("AutoJapaneseSetting", 0);
					if(checkValue == 0)
					{
						defaultLanguage = SupportLanguage.kJapanese;
						PlayerPrefs.SetInt("AutoJapaneseSetting",1);
					}
				}
			}
			else
			{
				// default Language Setting
				switch (Application.systemLanguage)
				{
				case SystemLanguage.English:
					defaultLanguage = SupportLanguage.kEnglish;
					break;
				case SystemLanguage.Korean:
					defaultLanguage = SupportLanguage.kKorean;
					break;
				case SystemLanguage.ChineseSimplified:
				// Both the generic and the simplified Chinese system languages map to simplified
				// Chinese; any device language not listed falls to English.
				case SystemLanguage.Chinese:
					defaultLanguage = SupportLanguage.kChineseSC;
					break;
				case SystemLanguage.ChineseTraditional:
					defaultLanguage = SupportLanguage.kChineseTC;
					break;
				case SystemLanguage.Japanese:
					defaultLanguage = SupportLanguage.kJapanese;
					
					if(IsJapanLanguageEnabled == false)
					{
						defaultLanguage = SupportLanguage.kEnglish;
						TempSorryEnable = true;
					}

					else
					{
						PlayerPrefs.SetInt("AutoJapaneseSetting",1);
					}
					break;
				case SystemLanguage.Spanish:
					defaultLanguage = SupportLanguage.kSpanish;
					break;
				case SystemLanguage.Portuguese:
					defaultLanguage = SupportLanguage.kBrazilPortuguese;
					break;
				case SystemLanguage.French:
					defaultLanguage = SupportLanguage.kFrench;
					break;
				case SystemLanguage.German:
					defaultLanguage = SupportLanguage.kGerman;
					break;
				case SystemLanguage.Russian:
					defaultLanguage = SupportLanguage.kRussian;
					break;
				default:
					defaultLanguage = SupportLanguage.kEnglish;
					break;
				}
			}

			ChangeLanguage(defaultLanguage);
		}

		/// <summary>
		/// PList로부터 데이터를 읽어들임
		/// </summary>
		/// <param name="plist"></param>
		public override void Load(PList plist)
		{
			m_stringBag = new Dictionary<int, string>();
			foreach(KeyValuePair<string, object> keyValue in plist)
			{
				// Entries are keyed by string.GetHashCode, not the key text, so two different keys
				// with equal hash codes cannot both be stored: the second Add throws
				// ArgumentException.
				m_stringBag.Add(keyValue.Key.GetHashCode(), (string)keyValue.Value);
			}	
		}
		
		/// <summary>
		/// StringID로 해당 문자열을 가져옴
		/// </summary>
		/// <param name="key"></param>
		/// <returns></returns>
		public string GetString(string key)
		{
			int hashCode = key.GetHashCode();
			if(m_stringBag.ContainsKey(hashCode) == false)
				return "String Bag Key Not Found";

			// The two-character sequence backslash-n stored in the plist becomes a real newline,
			// so text written as Line1\nLine2 shows on two lines.
			string value = m_stringBag[hashCode].Replace("\\n", "\n");

			return value;
		}

		public string GetString(string key, string item)
		{
			// The looked-up text is the format string, with item filling {0}; a missing key
			// returns fallback text with no placeholder, so item is dropped.
			return string.Format(GetString(key), item);
		}

		public void ChangeLanguage(SupportLanguage language)
		{
			m_currentLanguage = language;
			
			// A language with no file entry falls back to the English file, yet m_currentLanguage,
			// the saved preference and the font still use the requested language.
			if(m_plistFileName.ContainsKey(language))
			{
				Load(m_path + m_plistFileName[language]);
			}
			else
			{
				Load(m_path + m_plistFileName[m_baseLanguage]);
			}
			
			PlayerPrefs.SetInt(m_kLanguageString, (int)language);

			LocalizationManager.Instance.LoadFontAsset(language);
		}
	}
}
