using System;
using System.Globalization;

/// <summary>
/// Tells the game which language the device is set to. The member names are also the names of
/// the text files, so GameText loads Resources/Text/&lt;member&gt;.txt.
/// </summary>
public class GetDeviceLanguageSet
{
	public enum Language
	{
		Chinese,
		English,
		InternationalEnglish,
		French,
		Italian,
		German,
		Spanish,
		Korean,
		Japanese,
		TC,
		SC,
		JP,
		DE,
		FR,
		GR,
		SV,
		ENGLISH,
		JAPANESE,
		GERMAN,
		SPANISH,
		PORTUGESE,
	}

	/// <summary>
	/// The variable GAME_LANGUAGE, when it holds a member name (case counts, as English and
	/// ENGLISH are both members), picks the language. Otherwise the culture of this process is
	/// used, and a culture with no member gives English.
	/// </summary>
	public static Language getLanguage()
	{
		string name = Environment.GetEnvironmentVariable( "GAME_LANGUAGE" );
		if( !string.IsNullOrEmpty( name ) && Enum.IsDefined( typeof( Language ), name ) )
		{
			return ( Language )Enum.Parse( typeof( Language ), name );
		}

		switch( CultureInfo.CurrentUICulture.TwoLetterISOLanguageName )
		{
			case "zh":	return Language.Chinese;
			case "fr":	return Language.French;
			case "it":	return Language.Italian;
			case "de":	return Language.German;
			case "es":	return Language.Spanish;
			case "ko":	return Language.Korean;
			case "ja":	return Language.Japanese;
			case "sv":	return Language.SV;
			case "pt":	return Language.PORTUGESE;
		}

		return Language.English;
	}
}
