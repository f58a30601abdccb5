/*
 * Checks whether the Windows locale of the calling thread matches an expected locale ID, and turns
 * locale IDs into readable names. CheckLocale and GetCurrentLocaleDetails each build a fresh
 * ID-to-name table through LoadLocalesComplete, read the thread's locale through
 * PInvokeLocales.GetThreadLocale, and look that ID up in the table. CheckLocale shows a message
 * box on a mismatch and returns false, while GetCurrentLocaleDetails only returns a description
 * string. No state is kept between calls, so the table is rebuilt on every check.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace BrasaTec.Common.Locales
{
public static class Locale
{
	/// <summary>
	/// Returns true when verifyLocale is zero or equals the thread's locale ID; otherwise it shows
	/// a modal message box and returns false. For example, verifyLocale 0x0416 (1046) on a thread
	/// whose locale is 0x0409 (1033) fails the equality test. The check then finds 1033 in the
	/// table and shows Brazil - pt-br as the expected locale and United States - en-us as the
	/// current one before returning false.
	/// </summary>
	public static bool CheckLocale(int verifyLocale)
	{
		// Zero turns the check off, so the table is not built and the thread locale is not read.
		if (verifyLocale == 0)
			return true;

		var locales = new Dictionary<int, string>();
		// A new dictionary is needed on each call because LoadLocalesComplete inserts with Add,
		// which throws on keys already present.
		LoadLocalesComplete(locales);

		uint currentLocale = PInvokeLocales.GetThreadLocale();
		// The Win32 LCID comes back unsigned, and the cast lets it be compared with verifyLocale
		// and used as a table key; every key in the table fits well within the int range.
		var currentLocaleInt = (int)currentLocale;

		// A current locale equal to verifyLocale passes even when the table does not list it.
		if (verifyLocale == currentLocaleInt)
			return true;
		// The detailed message needs only the current locale to be in the table. When it is
		// absent, the user is instead asked to report the raw ID.
		if (locales.ContainsKey(currentLocaleInt))
		{
			string currentLocaleName = locales[currentLocaleInt];
			// An expected locale that is absent from the table is shown by its number.
			string expectedLocaleName = locales.ContainsKey(verifyLocale) ? locales[verifyLocale] : $"{verifyLocale}";
			System.Windows.Forms.MessageBox.Show("Error verifying Lang ID: " + expectedLocaleName + "\nThe current locale is detected as " + currentLocaleName + "\nPlease fix your locale in the Regional Settings Control Panel before continuing.");
		}
		else
			System.Windows.Forms.MessageBox.Show("Missing the locale translation.\nPlease contact support and let them know.\nLang ID: " + $"{currentLocaleInt}");

		// Both message branches end here, so the caller gets false only after the user has
		// dismissed the box.
		return false;
	}

	/// <summary>
	/// Describes the thread's locale without any user interaction, using the same lookup as
	/// CheckLocale, and rebuilds the table on every read of the property.
	/// </summary>
	public static string GetCurrentLocaleDetails
	{
		get
		{
			var locales = new Dictionary<int, string>();
			LoadLocalesComplete(locales);

			uint currentLocale = PInvokeLocales.GetThreadLocale();
			var currentLocaleInt = (int)currentLocale;

			// An unknown ID is formatted into the text with the current culture; an ID such as
			// 9999 yields the missing-translation text ending in Lang ID: 9999.
			if (!locales.ContainsKey(currentLocaleInt))
				return string.Format(System.Globalization.CultureInfo.CurrentCulture, "Missing the locale translation.\nLang ID: {0}", $"{currentLocaleInt}");

			string currentLocaleName = locales[currentLocaleInt];
			return "The current locale is detected as " + currentLocaleName;
		}
	}

	/// <summary>
	/// Fills the caller's dictionary with Windows locale IDs as keys and display names as values.
	/// The dictionary must not already hold any of these IDs, because each entry goes in through
	/// Dictionary.Add and a duplicate key throws ArgumentException. For the same reason, every ID
	/// in the list must be unique.
	/// </summary>
	public static void LoadLocalesComplete(Dictionary<int, string> dict)
	{
		// Each trailing comment gives the decimal value of the hex key; for example, 0x0436 is
		// 1078.
		DictAddEntry(dict, "Afrikaans - af", 0x0436);  // 1078
		DictAddEntry(dict, "Albanian - sq", 0x041C);   // 1052
		DictAddEntry(dict, "Algeria - ar-dz", 0x1401); // 5121
		DictAddEntry(dict, "Argentina - es-ar", 0x2C0A); // 11274
		DictAddEntry(dict, "Armenian - hy", 0x042B); // 1067
		DictAddEntry(dict, "Australia - en-au", 0x0C09); // 3081
		DictAddEntry(dict, "Austria - de-at", 0x0C07); // 3079
		DictAddEntry(dict, "Azeri - Cyrillic - az-az", 0x082C); // 2092
		DictAddEntry(dict, "Azeri - Latin - az-az", 0x042C); // 1068
		DictAddEntry(dict, "Bahrain - ar-bh", 0x3C01);  // 15361
		DictAddEntry(dict, "Basque - eu", 0x042D);   // 1069
		DictAddEntry(dict, "Belarusian - be", 0x0423);  // 1059
		DictAddEntry(dict, "Belgium - fr-be", 0x080C);  // 2060
		DictAddEntry(dict, "Belize - en-bz", 0x2809);   // 10249
		DictAddEntry(dict, "Bolivia - es-bo", 0x400A);  // 16394
		DictAddEntry(dict, "Brazil - pt-br", 0x0416);  // 1046
		DictAddEntry(dict, "Brunei - ms-bn", 0x083E);   // 2110
		DictAddEntry(dict, "Bulgarian - bg", 0x0402);   // 1026
		DictAddEntry(dict, "Canada - en-ca", 0x1009);   // 4105
		DictAddEntry(dict, "Canada - fr-ca", 0x0C0C);   // 3084
		DictAddEntry(dict, "Caribbean - en-cb", 0x2409); // 9225
		DictAddEntry(dict, "Catalan - ca", 0x0403); // 1027
		DictAddEntry(dict, "Chile - es-cl", 0x340A);  // 13322
		DictAddEntry(dict, "China - zh-cn", 0x0804); // 2052
		DictAddEntry(dict, "Colombia - es-co", 0x240A);  // 9226
		DictAddEntry(dict, "Costa Rica - es-cr", 0x140A);  // 5130
		DictAddEntry(dict, "Croatian - hr", 0x041A); // 1050
		DictAddEntry(dict, "Czech - cs", 0x0405); // 1029
		DictAddEntry(dict, "Danish - da", 0x0406); // 1030
		DictAddEntry(dict, "Dominican Republic - es-do", 0x1C0A); // 7178
		DictAddEntry(dict, "Dutch - Belgium - nl-b", 0x0813); // 2067
		DictAddEntry(dict, "Ecuador - es-ec", 0x300A); // 12298
		DictAddEntry(dict, "Egypt - ar-eg", 0x0C01); // 3073
		DictAddEntry(dict, "El Salvador - es-sv", 0x440A); // 17418
		DictAddEntry(dict, "Estonian - et", 0x0425);   // 1061
		DictAddEntry(dict, "F.Y.R.O. Macedonia - mk", 0x042F); // 1071
		DictAddEntry(dict, "Faroese - fo", 0x0438);  // 1080
		DictAddEntry(dict, "Farsi - fa", 0x0429);   // 1065
		DictAddEntry(dict, "Finland - sv-fi", 0x081D);   // 2077
		DictAddEntry(dict, "Finnish - fi", 0x040B); // 1035
		DictAddEntry(dict, "France - fr-fr", 0x040C);  // 1036
		DictAddEntry(dict, "Germany - de-de", 0x0407);  // 1031
		DictAddEntry(dict, "Great Britain - en-gb", 0x0809);   // 2057
		DictAddEntry(dict, "Greek - el", 0x0408); // 1032
		DictAddEntry(dict, "Guatemala - es-gt", 0x100A);  // 4106
		DictAddEntry(dict, "Hebrew - he", 0x040D); // 1037
		DictAddEntry(dict, "Hindi - hi", 0x0439);   // 1081
		DictAddEntry(dict, "Honduras - es-hn", 0x480A); // 18442
		DictAddEntry(dict, "Hong Kong SAR - zh-hk", 0x0C04); // 3076
		DictAddEntry(dict, "Hungarian - hu", 0x040E); // 1038
		DictAddEntry(dict, "Icelandic - is", 0x040F); // 1039
		DictAddEntry(dict, "Indonesian - id", 0x0421); // 1057
		DictAddEntry(dict, "Iraq - ar-iq", 0x0801); // 2049
		DictAddEntry(dict, "Ireland - en-ie", 0x1809); // 6153
		DictAddEntry(dict, "Ireland - gd-ie", 0x083C);   // 2108
		DictAddEntry(dict, "Italy - it-it", 0x0410); // 1040
		DictAddEntry(dict, "Jamaica - en-jm", 0x2009); // 8201
		DictAddEntry(dict, "Japanese - ja", 0x0411); // 1041
		DictAddEntry(dict, "Jordan - ar-jo", 0x2C01); // 11265
		DictAddEntry(dict, "Korean - ko", 0x0412); // 1042
		DictAddEntry(dict, "Kuwait - ar-kw", 0x3401); // 13313
		DictAddEntry(dict, "Latvian - lv", 0x0426);   // 1062
		DictAddEntry(dict, "Lebanon - ar-lb", 0x3001); // 12289
		DictAddEntry(dict, "Libya - ar-ly", 0x1001); // 4097
		DictAddEntry(dict, "Liechtenstein - de-li", 0x1407);   // 5127
		DictAddEntry(dict, "Lithuanian - lt", 0x0427);   // 1063
		DictAddEntry(dict, "Luxembourg - de-lu", 0x1007);   // 4103
		DictAddEntry(dict, "Luxembourg - fr-lu", 0x140C);   // 5132
		DictAddEntry(dict, "Macau SAR - zh-mo", 0x1404);   // 5124
		DictAddEntry(dict, "Malaysia - ms-my", 0x043E);   // 1086
		DictAddEntry(dict, "Maltese - mt", 0x043A);  // 1082
		DictAddEntry(dict, "Marathi - mr", 0x044E);   // 1102
		DictAddEntry(dict, "Mexico - es-mx", 0x080A);  // 2058
		DictAddEntry(dict, "Morocco - ar-ma", 0x1801); // 6145
		DictAddEntry(dict, "Netherlands - nl-nl", 0x0413); // 1043
		DictAddEntry(dict, "New Zealand - en-nz", 0x1409); // 5129
		DictAddEntry(dict, "Nicaragua - es-ni", 0x4C0A); // 19466
		DictAddEntry(dict, "Norwegian - Bokml - nb-no", 0x0414); // 1044
		DictAddEntry(dict, "Norwegian - Nynorsk - nn-no", 0x0814); // 2068
		DictAddEntry(dict, "Oman - ar-om", 0x2001); // 8193
		DictAddEntry(dict, "Panama - es-pa", 0x180A);  // 6154
		DictAddEntry(dict, "Paraguay - es-py", 0x3C0A);  // 15370
		DictAddEntry(dict, "Peru - es-pe", 0x280A);  // 10250
		DictAddEntry(dict, "Phillippines - en-ph", 0x3409);   // 13321
		DictAddEntry(dict, "Polish - pl", 0x0415); // 1045
		DictAddEntry(dict, "Portugal - pt-pt", 0x0816); // 2070
		DictAddEntry(dict, "Puerto Rico - es-pr", 0x500A);   // 20490
		DictAddEntry(dict, "Qatar - ar-qa", 0x4001); // 16385
		DictAddEntry(dict, "Raeto-Romance - rm", 0x0417);   // 1047
		DictAddEntry(dict, "Republic of Moldova - ro-mo", 0x0818);   // 2072
		// 0x819 is the same value as 0x0819 (2073), so the missing leading zero changes nothing.
		DictAddEntry(dict, "Republic of Moldova - ru-mo", 0x819);   // 2073
		DictAddEntry(dict, "Romania - ro", 0x0418); // 1048
		DictAddEntry(dict, "Russian - ru", 0x0419);   // 1049
		DictAddEntry(dict, "Sanskrit - sa", 0x044F); // 1103
		DictAddEntry(dict, "Saudi Arabia - ar-sa", 0x0401); // 1025
		DictAddEntry(dict, "Scotland - gd", 0x043C);   // 1084
		DictAddEntry(dict, "Serbian - Cyrillic - sr-sp", 0x0C1A); // 3098
		DictAddEntry(dict, "Serbian - Latin - sr-sp", 0x081A); // 2074
		DictAddEntry(dict, "Setsuana - tn", 0x0432);   // 1074
		DictAddEntry(dict, "Singapore - zh-sg", 0x1004);   // 4100
		DictAddEntry(dict, "Slovak - sk", 0x041B);   // 1051
		DictAddEntry(dict, "Slovenian - sl", 0x0424);   // 1060
		DictAddEntry(dict, "Sorbian - sb", 0x042E);   // 1070
		DictAddEntry(dict, "Southern Africa - en-za", 0x1C09); // 7177
		DictAddEntry(dict, "Southern Sotho - st", 0x0430);   // 1072
		// Both Spain entries carry the es-es tag but have different IDs, 3082 and 1034, so they
		// are separate keys and do not collide.
		DictAddEntry(dict, "Spain (Modern Sort) - es-es", 0x0C0A);  // 3082
		DictAddEntry(dict, "Spain (Traditional) - es-es", 0x040A);  // 1034
		DictAddEntry(dict, "Swahili - sw", 0x0441);   // 1089
		DictAddEntry(dict, "Sweden - sv-se", 0x041D); // 1053
		DictAddEntry(dict, "Switzerland - de-ch", 0x0807);   // 2055
		DictAddEntry(dict, "Switzerland - fr-ch", 0x100C);   // 4108
		DictAddEntry(dict, "Switzerland - it-ch", 0x0810);   // 2064
		DictAddEntry(dict, "Syria - ar-sy", 0x2801); // 10241
		DictAddEntry(dict, "Taiwan - zh-tw", 0x0404);   // 1028
		DictAddEntry(dict, "Tamil - ta", 0x0449);   // 1097
		DictAddEntry(dict, "Tatar - tt", 0x0444);   // 1092
		DictAddEntry(dict, "Thai - th", 0x041E); // 1054
		DictAddEntry(dict, "Trinidad - en-tt", 0x2C09);   // 11273
		DictAddEntry(dict, "Tsonga - ts", 0x0431);   // 1073
		DictAddEntry(dict, "Tunisia - ar-tn", 0x1C01); // 7169
		DictAddEntry(dict, "Turkish - tr", 0x041F); // 1055
		DictAddEntry(dict, "Ukrainian - uk", 0x0422);   // 1058
		DictAddEntry(dict, "United Arab Emirates - ar-ae", 0x3801); // 14337
		DictAddEntry(dict, "United States - en-us", 0x0409); // 1033
		DictAddEntry(dict, "Urdu - ur", 0x0420);   // 1056
		DictAddEntry(dict, "Uruguay - es-uy", 0x380A);  // 14346
		DictAddEntry(dict, "Uzbek – Latin - uz-uz", 0x0443);   // 1091
		// 0x843 equals 0x0843 (2115), which is distinct from the Latin Uzbek entry at 0x0443
		// (1091).
		DictAddEntry(dict, "Uzbek - Cyrillic - uz-uz", 0x843);   // 2115
		DictAddEntry(dict, "Venezuela - es-ve", 0x200A);  // 8202
		DictAddEntry(dict, "Vietnamese - vi", 0x042A);   // 1066
		DictAddEntry(dict, "Xhosa - xh", 0x0434);   // 1076
		DictAddEntry(dict, "Yemen - ar-ye", 0x2401); // 9217
		DictAddEntry(dict, "Yiddish - yi", 0x043D);   // 1085
		DictAddEntry(dict, "Zulu - zu", 0x0435);   // 1077
	}

	/// <summary>
	/// Takes the name before the ID, the reverse of the dictionary's key-value order, and stores
	/// the ID as the key.
	/// </summary>
	private static void DictAddEntry(IDictionary<int, string> dict, string locale, int localeInt)
	{
		dict.Add(localeInt, locale);
	}
}

/// <summary>
/// Holds the native declaration used to read the calling thread's locale.
/// </summary>
internal class PInvokeLocales
{
	/// <summary>
	/// GetThreadLocale from kernel32 returns the LCID of the calling thread, so the result reflects
	/// that thread's own locale setting rather than a process-wide value.
	/// </summary>
	[DllImport("kernel32.dll", SetLastError = true)]
	public static extern uint GetThreadLocale();
}
}
