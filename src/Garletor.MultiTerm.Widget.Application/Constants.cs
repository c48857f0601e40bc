/*
 * Holds fixed values for the widget: the help-topic link names, the window title and the default
 * control font size.
 */
namespace Garletor.MultiTerm.Widget.Application
{
	/// <summary>
	/// Summary description for Constants.
	/// </summary>
	internal static class Constants
	{
		#region ----- Help File Link Name -----
		public static readonly string ConfigWindowHelp    = "Configuring_MTLW";
		public static readonly string SearchWindowHelp    = "Doing_a_Search";
		public static readonly string TopLevelHelp        = "StartPage";
		public static readonly string SearchResultsWindowHelp = "Results_Window";
		#endregion ----- Help File Link Name -----

		public static readonly string WidgetTitle      = "MultiTerm Widget";
        /// <summary>
        /// Unlike the strings above, this is not readonly, so code can change it at run time.
        /// </summary>
        public static int DefaultControlFontSize = 11;
	}

}
