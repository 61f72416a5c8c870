/// <summary>
/// Languages of the string bags. The number is saved in PlayerPrefs ("StringBagLanguage"), so
/// the values must stay as they are.
/// </summary>
public enum SupportLanguage
{
	kEnglish = 0,
	kKorean = 1,
	kJapanese = 2,
	kChineseSC = 3,
	kChineseTC = 4,
	kSpanish = 5,
	kBrazilPortuguese = 6,
	kFrench = 7,
	kGerman = 8,
	kRussian = 9,
}
