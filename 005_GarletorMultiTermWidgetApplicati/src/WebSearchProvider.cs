using System.Collections.Generic;
using System.Drawing;
using Garletor.MultiTerm.Core.Logging;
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
	}
}
