using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Web;
using Garletor.MultiTerm.Core.Logging;
using Garletor.MultiTerm.Core.Utilities;
using log4net;

namespace Garletor.MultiTerm.Widget.Application
{
	/// <summary>
	/// This class is used to hold a web search result providers data.
	/// </summary>
	public class WebSearchProvider
	{
		public static readonly string GARLETORProviderName = "MultiTerm Widget";

		public string Name;
		public string IconPath;
		public Bitmap Icon;
		/// <summary>
		/// The url of the search.
		/// This has following tokens to specify where items that the widget will replace should be placed.
		/// In addition it also has paramaters that are used to specify how some items should be HTML encoded.
		/// 
		/// Entire clean Url provided by the user.
		/// ## - general token
		/// #TK# - <seealso cref="UrlEncodingType"/>
		/// #TL# - <seealso cref="LanguageMap"/>
		/// #TL2# - for multiple language search strings, this one ignores the LanguageMap
		/// #2L# - source language code e.g. "en-GB"
		/// #3L# - target language code e.g. "de"
		/// #CC# - clipboard content
		/// #SEL# - selected text from current window
		/// </summary>
		public string Url;
		/// <summary>
		/// Controls how the #TK# token is encoded when it is placed in Url.
		/// </summary>
		public UrlEncodingType UrlEncodingType;
		
		/// <summary>
		/// Per the Url tokens, only #TL# goes through LanguageMap, while #TL2# ignores it, as do
		/// #2L# and #3L#.
		/// </summary>
		public LanguageMappingType LanguageMappingType;
		
		/// <summary>
		/// This is a map used to map GARLETOR language names to the ones used by the search provider
		/// For example they may require "en rather than "en-GB" and "zh" rather than "zh-Hans-CN" 
		/// </summary>
		public Dictionary<string, string> LanguageMap = new Dictionary<string, string>();
	
		/// <summary>
		/// The Url with {0} the source language, {1} the target language, both as LanguageMappingType
		/// maps the locales, and {2} the text, URL-encoded as UrlEncodingType says.
		/// </summary>
		public string GetSearchUrl(string text, string sourceLocale, string targetLocale)
		{
			Encoding encoding = UrlEncodingType == UrlEncodingType.Windows1252 ? Encoding.GetEncoding(1252) : Encoding.UTF8;
			return string.Format(Url, MapLanguage(sourceLocale), MapLanguage(targetLocale), HttpUtility.UrlEncode(text, encoding));
		}

		/// <summary>
		/// None: the locale as it is; Iso: its two-letter language code; English_Name: its language's
		/// English name in lower case; Table: LanguageMap's entry for the locale or its language.
		/// </summary>
		private string MapLanguage(string locale)
		{
			var language = CultureUtilities.GetNeutralCultureInfoFromCulture(CultureUtilities.GetCultureInfoFromIsoCode(locale));
			switch (LanguageMappingType)
			{
				case LanguageMappingType.Iso:
					return language == null ? locale : language.TwoLetterISOLanguageName;
				case LanguageMappingType.English_Name:
					return language == null ? locale : language.EnglishName.ToLower();
				case LanguageMappingType.Table:
					return LanguageMap.Where(pair => string.Equals(pair.Key, locale, StringComparison.OrdinalIgnoreCase) ||
						(language != null && string.Equals(pair.Key, language.TwoLetterISOLanguageName, StringComparison.OrdinalIgnoreCase)))
						.Select(pair => pair.Value).DefaultIfEmpty(locale).First();
				default:
					return locale;
			}
		}
	}
}
