using log4net;
using Garletor.MultiTerm.Client.Api;
using Garletor.MultiTerm.Client.Api.Search;
using Garletor.MultiTerm.Client.UI.WPF;
using Garletor.MultiTerm.Client.UI.WPF.Controls;
using Garletor.MultiTerm.Client.UI.WPF.Search;
using Garletor.MultiTerm.Core.Logging;
using Garletor.MultiTerm.Core.Resources;
using Garletor.MultiTerm.Core.Settings;
using Garletor.MultiTerm.Core.Utilities;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace Garletor.MultiTerm.Widget.Application
{
    /// <summary>
    /// Interaction logic for SearchResultsWindow.xaml
    /// </summary>
    public partial class SearchResultsWindow
    {
        /// <summary>
        /// Window_Loaded starts this fade-in, and its Completed handler moves focus into the
        /// results list.
        /// </summary>
        readonly Storyboard _BeginShowResultsStoryBoard;
        /// <summary>
        /// This is the fade-out started by OnBackToSearchResultsClick; its Completed handler closes
        /// the window through CloseResultsWindow.
        /// </summary>
        readonly Storyboard _EndShowResultsStoryBoard;

        /// <summary>
        /// CreateCommandBindings binds this command to the back action and gives it the Escape
        /// gesture.
        /// </summary>
        private RoutedCommand _SearchCloseCommand = new RoutedCommand();
        /// <summary>
        /// CreateCommandBindings binds this command to OnHideClick and gives it the Ctrl+H gesture.
        /// </summary>
        private RoutedCommand _HideCommand = new RoutedCommand();

        /// <summary>
        /// WebSearchClicked uses the Key as the text for a toolbar web search, and the Value holds
        /// the result rows.
        /// </summary>
        KeyValuePair<string, ReadOnlyCollection<SearchResult>> _SearchResults;
        DefinitionIndex _Source;
        string _SearchTerm;
        /// <summary>
        /// Null means the current termbase has no PDF, and infoPanel_MouseEnter shows the hand
        /// cursor only when it is not null.
        /// </summary>
        string _PdfFile;
        List<WebSearchProvider> _WebSearchProviders;
        /// <summary>
        /// Stays null when there are no web-search providers, which is why Window_Closing checks
        /// it.
        /// </summary>
        SearchButtonHandler _SearchButtonHandler;
        WidgetSettings _WidgetSettings;

        #region Logging
        private static readonly ILog _Logger = GenericLogger.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        #endregion

        /// <summary>
        /// The setter dereferences the value at once, so it must not be null. It pushes the saved
        /// orientation and zoom into the viewer, and the viewer's change handlers write new values
        /// back into these settings.
        /// </summary>
        internal WidgetSettings WidgetSettings
        {
            get { return _WidgetSettings; }
            set 
            { 
                _WidgetSettings = value;
                EntryViewerControl.Orientation = _WidgetSettings.GetOrientation();
                EntryViewerControl.Zoom = _WidgetSettings.GetZoom();
            }
        }

        public SearchResultsWindow(List<WebSearchProvider> providers)
        {
            GenericLogger.LogFunctionEntry(_Logger);
            InitializeComponent();
            EntryViewerControl.EntryChanged += new EntryViewer.EntryChangedHandler(EntryViewerControl_EntryChanged);
            EntryViewerControl.OrientationChanged += new EntryViewer.OrientationChangedHandler(EntryViewerControl_OrientationChanged);
            EntryViewerControl.ZoomChanged += new EntryViewer.ZoomChangedHandler(EntryViewerControl_ZoomChanged);

            _WebSearchProviders = providers;

            grid.Visibility = Visibility.Hidden;
            SearchResultsList.SearchResultChangedEvent += new SearchResultList.SearchResultChangedHandler(SearchResultsList_SearchResultChangedEvent);
            SearchResultsList.ContextMenuSelected += new SearchResultList.ContextMenuSelectedHandler(SearchResultsList_ContextMenuSelected);

            // FindResource throws if a storyboard key is missing from the window resources.
            this._EndShowResultsStoryBoard = (Storyboard)this.FindResource("EndShowResults");
            this._BeginShowResultsStoryBoard = (Storyboard)this.FindResource("BeginShowResults");
            // Only the fade-in Completed handler is attached here; the fade-out handler is
            // attached in OnBackToSearchResultsClick.
            _BeginShowResultsStoryBoard.Completed += new EventHandler(_BeginShowResultsStoryBoard_Completed);

            CreateCommandBindings();

            btnBackToSearch.ToolTip = SharedUi.GetTooltipContent(string.Format(ResourceLibrary.GetString("Tip_BackToSearch")));
            btnHide.ToolTip = SharedUi.GetTooltipContent(string.Format(ResourceLibrary.GetString("Hide")));
            GenericLogger.LogFunctionExit(_Logger);
        }

        ~SearchResultsWindow()
        {
            EntryViewerControl = null;
            _SearchCloseCommand = null;
            _HideCommand = null;
        }

        /// <summary>
        /// Saves the new zoom to the settings first, so the value is kept, and then applies it to
        /// the viewer.
        /// </summary>
        private void EntryViewerControl_ZoomChanged(double value)
        {
            _WidgetSettings.SetZoom(value);
            EntryViewerControl.Zoom = value;
        }

        private void EntryViewerControl_OrientationChanged(System.Windows.Controls.Orientation orientation)
        {
            _WidgetSettings.SetOrientation(orientation);
            EntryViewerControl.Orientation = orientation;
        }

        /// <summary>
        /// The gestures are added to the command objects themselves, so these bindings respond to
        /// the keys as well as to direct command calls.
        /// </summary>
        private void CreateCommandBindings()
        {
            CommandBindings.Add(new CommandBinding(_SearchCloseCommand, OnBackToSearchResultsClick));
            _SearchCloseCommand.InputGestures.Add(new KeyGesture(Key.Escape));
            CommandBindings.Add(new CommandBinding(_HideCommand, OnHideClick));
            _HideCommand.InputGestures.Add(new KeyGesture(Key.H, ModifierKeys.Control)); 
        }

        /// <summary>
        /// Puts the resize grip back, which also undoes the NoResize marker set during the
        /// fade-out. True tells the ShowDialog caller that the user went back to search, while Hide
        /// returns false. Setting DialogResult requires that the window was opened with ShowDialog.
        /// </summary>
        internal void CloseResultsWindow()
        {
            this.ResizeMode = ResizeMode.CanResizeWithGrip;
            this.DialogResult = true;
            Close();
        }

        /// <summary>
        /// Keeps the list selection in step when the viewer moves to another entry by itself.
        /// </summary>
        void EntryViewerControl_EntryChanged(Entry entry, Termbase termbase)
        {
            SearchResultsList.SelectEntry(entry, termbase);
        }

        public KeyValuePair<string, ReadOnlyCollection<SearchResult>> SearchResults
        {
            get
            {
                return _SearchResults;
            }
            set
            {
                _SearchResults = value;
                SearchResultsList.SearchResults = _SearchResults;
                // For a null or empty result list the header shows the no-match text and the
                // viewer is hidden. A non-empty list leaves the header as it is until a result is
                // selected.
                if (_SearchResults.Value == null || _SearchResults.Value.Count == 0)
                {
                    lblTermbaseName.Text = "";
                    lblTermbaseCopyright.Text = ResourceLibrary.GetString("NoMatchingTerms");
                    imgTermbaseIcon.Visibility = Visibility.Collapsed;
                    EntryViewerControl.Visibility = Visibility.Collapsed;
                }
            }
        }

        public DefinitionIndex Source
        {
            get
            {
                return _Source;
            }
            set
            {
                // Source must not be null. A right-to-left locale mirrors the whole grid layout.
                _Source = value;
                bool rightToLeft = Garletor.MultiTerm.Core.Utilities.CultureUtilities.IsRightToLeft(_Source.Locale);
                this.grid.FlowDirection = (rightToLeft) ? System.Windows.FlowDirection.RightToLeft : System.Windows.FlowDirection.LeftToRight;
            }
        }

        public DefinitionIndex Target
        {
            get;
            set;
        }

        public string SearchTerm
        {
            get 
            {
                return _SearchTerm;
            } 
            set 
            {
                _SearchTerm = value;
                // The term fills the format placeholder of the tooltip. The title gets a suffix,
                // so "tree" becomes " - tree", while null or empty gives "".
                btnWebSearch.ToolTip = SharedUi.GetTooltipContent(string.Format(ResourceLibrary.GetString("WebSearchForTerm"), _SearchTerm));
                lblTitle.Text = String.IsNullOrEmpty(value) ? "" : " - " + value;
            }
        }

        /// <summary>
        /// Raised through WebSearchRequested from both the toolbar split button and the list's
        /// context menu.
        /// </summary>
        public delegate void WebSearchHandler(string ResultsKey, WebSearchProvider provider, DefinitionIndex Source, DefinitionIndex Target);
        public event WebSearchHandler WebSearchEvent;

        /// <summary>
        /// Loads the entry through the Source and Target indexes, moves the searched term to the
        /// front and shows the entry in the viewer. One specific COM error shows a "not readable"
        /// message and hides the viewer. Any other COM error is logged and rethrown, and exceptions
        /// of other types are not caught here.
        /// </summary>
        void DisplayEntry(SearchResult searchResult)
        {
            Termbase termbase = searchResult.Termbase;
            int entryId = searchResult.EntryId;

            GenericLogger.LogFunctionEntry(_Logger);
            List<DefinitionIndex> defs = new List<DefinitionIndex> { Source, Target };
            Entry entry = null;

            try
            {
                // When Source and Target have the same label, for example both "English", that
                // index is requested only once. Both must be non-null.
                if (defs[0].Label == defs[1].Label)
                {
                    defs.RemoveAt(1);
                }
                entry = termbase.GetEntry(entryId, defs);
                SortTerms(entry, searchResult.Text); 
                EntryViewerControl.SetEntry(termbase, entry, Source, Target);
                EntryViewerControl.Visibility = Visibility.Visible;
            }
            catch (System.Runtime.InteropServices.COMException ex)
            {
                // Only this one COM error code is treated as an entry the user may not read; it is
                // logged at debug level and not rethrown.
                if (ex.ErrorCode == unchecked((int)0x80040219))
                {
                    lblTermbaseCopyright.Text = ResourceLibrary.GetString("Entry_Class_Is_Not_Readable");
                    if (_Logger.IsDebugEnabled)
                    {
                        _Logger.Debug(MethodBase.GetCurrentMethod().Name + " - Entry class prevents access to entry " + entryId.ToString() + ": " + ex.Message);
                    }
                }
                else
                {
                    lblTermbaseCopyright.Text = ResourceLibrary.GetString("Entry_Cannot_Access");
                    _Logger.Error(MethodBase.GetCurrentMethod().Name + " - Can't display entry " + entryId.ToString() + ": " + ex.Message);          
                    throw (ex);
                }
                // Only the handled error code reaches this line, because the other branch rethrows
                // first.
                EntryViewerControl.Visibility = Visibility.Collapsed;
            }
            GenericLogger.LogFunctionExit(_Logger);
        }

        /// <summary>
        /// In each index whose name equals Source.Label, this moves the first term equal to the
        /// searched text to position 0. For example, [a, b, c] searched as "c" becomes [c, a, b].
        /// The string comparison is exact and case-sensitive.
        /// </summary>
        private void SortTerms(Entry entry, string term)
        {
            foreach (EntryIndex index in entry.Indexes)
            {
                if (index.Name == Source.Label)
                {
                    if (index.Terms.Count == 0 || index.Terms[0].Value == term)
                    {
                        // This return leaves the whole method, so later indexes with the same name
                        // are not examined once one is empty or already starts with the term.
                        return;
                    }
                    EntryTerm termToPromote = null;

                    // The loop starts at 1 because position 0 was already checked above.
                    for (int count = 1; count < index.Terms.Count; count++)
                    {
                        if (index.Terms[count].Value == term)
                        {
                            termToPromote = index.Terms[count];
                            break;
                        }
                    }
                    if (termToPromote != null)
                    {
                        index.Terms.Remove(termToPromote);
                        index.Terms.Insert(0, termToPromote);
                    }
                }
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The saved geometry is restored before EnsureWindowVisibility, so the visibility
            // check works on the restored position.
            WidgetSettings.GetWindowGeometry("SearchResults", this, null);
            SetupWebSearch();
            ColumnSearchResultList.Width = new GridLength(WidgetSettings.GetResultListWidth());
            SharedUi.EnsureWindowVisibility(this);
            // The saved value scales the default size, so a factor of 1.5 on a default of 12 gives
            // 18.
            SearchResultsList.FontSize = Constants.DefaultControlFontSize * WidgetSettings.GetFontSize();
            _BeginShowResultsStoryBoard.Begin();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Uses the same "SearchResults" key that Window_Loaded reads, so the next window opens
            // where this one closed.
            WidgetSettings.SetWindowGeometry("SearchResults", this);
            WidgetSettings.SetResultListWidth(ColumnSearchResultList.Width.Value);
            if (_SearchButtonHandler != null)
            {
               WidgetSettings.SetResultsSearchProvider(_SearchButtonHandler.CurrentProvider.Name);
            }
        }



        /// <summary>
        /// Closes at once without the fade, returning false so the caller can tell hiding apart
        /// from going back to search.
        /// </summary>
        private void OnHideClick(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            Close();
        }
        
        private void _BeginShowResultsStoryBoard_Completed(object sender, EventArgs e)
        {
            SearchResultsList.FocusResults();
        }

        private void _EndShowResultsStoryBoard_Completed(object sender, EventArgs e)
        {
           CloseResultsWindow();
        }

        /// <summary>
        /// The tag is the provider object passed to AddMenuItem in SetupWebSearch. The search uses
        /// the clicked item's text, not the original search term.
        /// </summary>
        void SearchResultsList_ContextMenuSelected(object tag, SearchResultItem item)
        {
            WebSearchRequested(item.SearchResult.Text, (WebSearchProvider)tag, Source, Target);
        }

        void SearchResultsList_SearchResultChangedEvent(SearchResult searchResult)
        {
            SetupTermbaseInfo(searchResult.Termbase);
            DisplayEntry(searchResult);
        }

        private void OnBackToSearchResultsClick(object sender, RoutedEventArgs e)
        {
            // The resize grip is off while the fade-out runs; a further back click or Escape then
            // leaves that fade to finish, so CloseResultsWindow runs once.
            if (ResizeMode == ResizeMode.NoResize)
                return;
            ResizeMode = ResizeMode.NoResize;
            // The handler is removed before it is added, so it is attached once.
            _EndShowResultsStoryBoard.Completed -= new EventHandler(_EndShowResultsStoryBoard_Completed);
            _EndShowResultsStoryBoard.Completed += new EventHandler(_EndShowResultsStoryBoard_Completed);
            BeginStoryboard(_EndShowResultsStoryBoard);
        }

        /// <summary>
        /// Nothing happens when no handler is subscribed.
        /// </summary>
        void WebSearchRequested(string searchText, WebSearchProvider provider, DefinitionIndex Source, DefinitionIndex Target)
        {
           if (WebSearchEvent != null)
           {
              WebSearchEvent.Invoke(searchText, provider, Source, Target);
           }
        }

        void WebSearchClicked(object sender, RoutedEventArgs e)
        {
            SplitButton splitButton = (SplitButton)sender;
            // The provider comes from the Tag of the split button's current item, and the search
            // text is the results key.
            WebSearchRequested(_SearchResults.Key, (WebSearchProvider)splitButton.CurrentItem.Tag, Source, Target);
        }

        /// <summary>
        /// A double click toggles between maximized and normal and leaves a minimized window as it
        /// is. Any other press drags the window.
        /// </summary>
        private void TitleBarMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount >= 2 && e.LeftButton == MouseButtonState.Pressed)
            {
                if (WindowState == WindowState.Maximized)
                {
                    WindowState = WindowState.Normal;
                }
                else if (WindowState == WindowState.Normal)
                {
                    WindowState = WindowState.Maximized;
                }
            }
            else
            {
                this.DragMove();
            }
        }

        /// <summary>
        /// Opens the termbase PDF through the shell's file association and reports a failure to the
        /// user instead of throwing.
        /// </summary>
        private void infoPanel_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            GenericLogger.LogFunctionEntry(_Logger);
            try
            {
                Process.Start(_PdfFile);
            }
            catch (System.ComponentModel.Win32Exception ex)
            {
                _Logger.Error(MethodBase.GetCurrentMethod().Name + " - No pdf reader found on the system");
                // No application associated with the file (ERROR_NO_ASSOCIATION) is reported as
                // having no PDF reader installed; any other Win32 failure gets the generic message.
                if (ex.NativeErrorCode == 1155)
                {
                    AncillaryWindowManagement.ShowError(ResourceLibrary.GetString("Install_Acrobat"), ResourceLibrary.GetString("CannotDisplayPDFInformation"), ex);
                }
                else
                {
                    AncillaryWindowManagement.ShowError(ResourceLibrary.GetString("CannotDisplayPDFInformation"), ResourceLibrary.GetString("Generic_Error"), ex);
                }
            }
            catch (Exception ex)
            {
                _Logger.Error(MethodBase.GetCurrentMethod().Name + " - Displaying pdf failed: " + ex.Message);
                AncillaryWindowManagement.ShowError(ResourceLibrary.GetString("CannotDisplayPDFInformation"), ResourceLibrary.GetString("Generic_Error"), ex);
            }
            GenericLogger.LogFunctionExit(_Logger);
        }

        private void infoPanel_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (_PdfFile != null)
            {
                this.Cursor = Cursors.Hand;
            }
        }

        private void infoPanel_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            this.Cursor = Cursors.Arrow;
        }

        /// <summary>
        /// The click handler is removed before it is added, so it never stacks up across
        /// selections, and it stays removed for a termbase without a PDF. The icon is hidden first,
        /// so the previous termbase's icon does not remain.
        /// </summary>
        private void SetupTermbaseInfo(Termbase termbase)
        {
            GenericLogger.LogFunctionEntry(_Logger);
            lblTermbaseName.Text = termbase.Name;
            lblTermbaseCopyright.Text = termbase.Copyright;

            _PdfFile = termbase.PdfFile;
            if (_PdfFile != null)
            {
                TermbaseInfoPanel.ToolTip = SharedUi.GetTooltipContent(string.Format(ResourceLibrary.GetString("ReadTermbasePDF")));
                TermbaseInfoPanel.MouseLeftButtonUp -= infoPanel_MouseLeftButtonUp;
                TermbaseInfoPanel.MouseLeftButtonUp += infoPanel_MouseLeftButtonUp;
            }
            else
            {
                TermbaseInfoPanel.ToolTip = null;
                TermbaseInfoPanel.MouseLeftButtonUp -= infoPanel_MouseLeftButtonUp;
            }

            imgTermbaseIcon.Visibility = Visibility.Collapsed;
            if (termbase.Icon != null)
            {
                imgTermbaseIcon.Visibility = Visibility.Visible;
                imgTermbaseIcon.Source = SharedUi.SourceFromBitmap(termbase.Icon);
            }
            GenericLogger.LogFunctionExit(_Logger);
        }

        /// <summary>
        /// With providers, the button handler restores the saved provider and each provider becomes
        /// a context-menu entry on the list. Without providers, the button is hidden and
        /// _SearchButtonHandler stays null.
        /// </summary>
        void SetupWebSearch()
        {
           GenericLogger.LogFunctionEntry(_Logger);
           if (_WebSearchProviders.Count > 0)
           {
              _SearchButtonHandler = new SearchButtonHandler(btnWebSearch, WidgetSettings);
              _SearchButtonHandler.SetupSearchButton(WidgetSettings.GetResultsSearchProvider(), false, true);                           
              foreach (WebSearchProvider provider in _WebSearchProviders)
              {
                 string menuItemString = ResourceLibrary.GetString("SearchTermUsing");
                 menuItemString = string.Format(menuItemString, provider.Name);
                 SearchResultsList.AddMenuItem(menuItemString, provider, provider.Icon);
              }
           }
           else
           {
              btnWebSearch.Visibility = Visibility.Collapsed;
           }
           GenericLogger.LogFunctionExit(_Logger);
        }
    }
}
