/*
 * The widget's main window takes text from its search box, the global hotkey or the mouse gesture.
 * It runs that text either as a termbase search in the source index of the connected termbases or
 * as a web search with the current provider. The constructor connects the termbases the settings
 * list and picks the source and target indices. Once a window handle exists, it hooks the message
 * loop and registers the hotkey and mouse monitor, and after loading it fills the search button.
 * Closing saves the geometry and the chosen provider, unregisters the hotkey and shuts the
 * application down.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using Garletor.MultiTerm.Client.Api;
using Garletor.MultiTerm.Client.Api.Search;
using Garletor.MultiTerm.Core.Logging;
using Garletor.MultiTerm.Core.Resources;
using log4net;
using Keys = System.Windows.Forms.Keys;

namespace Garletor.MultiTerm.Widget.Application
{
    /// <summary>
    /// The widget: a search box whose text is searched in the source index of the connected
    /// termbases, or on the web, with the provider of the search button. It owns the settings, the
    /// termbases and the text capture (global hotkey and mouse gesture).
    /// </summary>
    public partial class WidgetWindow
    {
        private static readonly ILog _Logger = GenericLogger.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// The id given to RegisterHotKey; WndProc matches it against wParam of WM_HOTKEY, and
        /// UnregisterHotKey releases it under the same id.
        /// </summary>
        private const int HotKeyId = 1;
        /// <summary>
        /// The Win32 message a registered hotkey posts to the window that registered it.
        /// </summary>
        private const int WM_HOTKEY = 0x0312;

        private readonly WidgetSettings _WidgetSettings = new WidgetSettings();
        private readonly TerminologyAccess _TerminologyAccess = new TerminologyAccess();
        private readonly TextCapture _TextCapture = new TextCapture();
        /// <summary>
        /// Created only in Window_Loaded, so btnSearch_Click and Window_Closing depend on the
        /// window having loaded.
        /// </summary>
        private SearchButtonHandler _SearchButtonHandler;
        /// <summary>
        /// Either index may be null when no index is available; Search then shows a message, and
        /// WebSearch passes a null locale.
        /// </summary>
        private DefinitionIndex _Source;
        private DefinitionIndex _Target;
        /// <summary>
        /// Zero until Window_SourceInitialized; the hotkey calls need the real handle.
        /// </summary>
        private IntPtr _Handle;

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool RegisterHotKey(IntPtr hWnd, int id, uint modifiers, uint virtualKey);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool UnregisterHotKey(IntPtr hWnd, int id);

        public WidgetWindow()
        {
            InitializeComponent();
            Title = Constants.WidgetTitle;
            // Termbases are connected before the window has a handle, while hotkey and mouse
            // capture wait for SourceInitialized.
            ConnectTermbases();
            // TextCaptured moves its work onto the dispatcher, so the handler can be raised off
            // the UI thread.
            _TextCapture.CaptureTextHandler += TextCaptured;
        }

        /// <summary>
        /// Connects the local and server termbases the settings list, then takes the source and
        /// target indices.
        /// </summary>
        private void ConnectTermbases()
        {
            Dictionary<string, bool> localTermbases = _WidgetSettings.ReadLocalTermbaseSettings();
            foreach (Termbase termbase in _TerminologyAccess.LocalRepository.GenericTermbases)
            {
                bool connected;
                // A local termbase that is missing from the settings or stored as false stays
                // disconnected.
                if (localTermbases.TryGetValue(termbase.PhysicalName, out connected) && connected)
                    termbase.Connect();
            }
            foreach (KeyValuePair<string, List<string>> server in _WidgetSettings.ReadServerTermbaseSettings())
            {
                // Each settings key is a server address, turned into a Uri to open that server's
                // repository.
                foreach (Termbase termbase in _TerminologyAccess.GetServerRepository(new Uri(server.Key)).Termbases)
                {
                    if (server.Value.Contains(termbase.PhysicalName))
                        termbase.Connect();
                }
            }
            SetIndices();
        }

        private void SetIndices()
        {
            // Key is the source index and Value is the target index.
            KeyValuePair<DefinitionIndex, DefinitionIndex> indices = _WidgetSettings.SetDefaultIndices(_TerminologyAccess);
            _Source = indices.Key;
            _Target = indices.Value;
        }

        /// <summary>
        /// Searches the source index for the text and shows the results; back to the widget when the
        /// results window asks for it, else the widget stays hidden.
        /// </summary>
        private void Search()
        {
            // With no source index, the message names the search text and the widget stays
            // visible.
            if (_Source == null)
            {
                AncillaryWindowManagement.ShowMessage(ResourceLibrary.GetString("NoOpenTermbases"), txtSearch.Text);
                return;
            }
            // Hits are capped by the settings, sorted ascending and matched against the labels of
            // the shared source index.
            var search = new TermbaseSearch
            {
                SearchExpression = txtSearch.Text,
                MaximumHits = _WidgetSettings.GetSearchResultsLength(),
                SearchMode = SearchMode.Translations,
                SearchOrder = SearchOrder.Ascending,
                SharedSourceIndex = _Source,
                IndexMatchingType = IndexMatchingType.MatchForLabel
            };
            // Every termbase connected at this moment is searched, including ones connected
            // through the settings dialog.
            foreach (Termbase termbase in _TerminologyAccess.ConnectedTermbases)
                search.AddTermbase(termbase);

            // The results window gets the web providers, so it can raise WebSearchEvent;
            // search.Execute runs here, before the window shows.
            var resultsWindow = new SearchResultsWindow(_WidgetSettings.GetWebSearchProviders())
            {
                WidgetSettings = _WidgetSettings,
                Source = _Source,
                Target = _Target,
                SearchTerm = txtSearch.Text,
                SearchResults = new KeyValuePair<string, ReadOnlyCollection<SearchResult>>(txtSearch.Text, search.Execute())
            };
            resultsWindow.WebSearchEvent += WebSearch;
            // The widget is hidden while the modal results window is open and returns only when
            // ShowDialog yields true.
            Hide();
            if (resultsWindow.ShowDialog() == true)
            {
                Show();
                Activate();
                txtSearch.Focus();
                txtSearch.SelectAll();
            }
        }

        private void WebSearch(string searchText, WebSearchProvider provider, DefinitionIndex source, DefinitionIndex target)
        {
            // A null index gives a null locale to GetSearchUrl.
            AncillaryWindowManagement.ShowInternetBrowser(provider.GetSearchUrl(searchText, source == null ? null : source.Locale, target == null ? null : target.Locale));
        }

        private void TextCaptured(string text, bool hasCapturedText)
        {
            // Invoke blocks the capturing thread until the widget has been shown and the optional
            // search has finished.
            Dispatcher.Invoke(new Action(() =>
            {
                Show();
                Activate();
                // An empty capture still brings the widget forward but leaves the search box
                // unchanged.
                if (string.IsNullOrEmpty(text))
                    return;
                txtSearch.Text = text;
                // Auto-search always runs the termbase search, whatever provider the button
                // currently shows.
                if (_WidgetSettings.IsAutoSearchEnabled())
                    Search();
            }));
        }

        /// <summary>
        /// Registers the hotkey and starts the mouse monitor as the settings say.
        /// </summary>
        private void RegisterCapture()
        {
            Keys hotKey = _WidgetSettings.GetGlobalHotKey();
            // Maps the Forms modifier flags to RegisterHotKey's Alt=1, Control=2, Shift=4. For
            // example, Ctrl+Shift+F gives 2|4=6, and masking with Keys.KeyCode strips the modifier
            // bits to leave the virtual key F.
            uint modifiers = ((hotKey & Keys.Alt) != 0 ? 1u : 0u) | ((hotKey & Keys.Control) != 0 ? 2u : 0u) | ((hotKey & Keys.Shift) != 0 ? 4u : 0u);
            // A failed registration is only logged; the mouse monitor below is started either way.
            if (!RegisterHotKey(_Handle, HotKeyId, modifiers, (uint)(hotKey & Keys.KeyCode)))
                _Logger.Error("Cannot register the hotkey " + hotKey + ": error " + Marshal.GetLastWin32Error());
            _TextCapture.StartMouseMonitor(_WidgetSettings.GetMouseButtonActivation(), _WidgetSettings.GetMouseKeyActivation());
        }

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // Only our own hotkey is marked handled; other messages go on to WPF, and zero is
            // returned for all.
            if (msg == WM_HOTKEY && wParam.ToInt32() == HotKeyId)
            {
                _TextCapture.CaptureFromHotKey();
                handled = true;
            }
            return IntPtr.Zero;
        }

        private void Window_SourceInitialized(object sender, EventArgs e)
        {
            // The handle first exists at SourceInitialized, which makes this the earliest point to
            // hook messages and register the hotkey.
            _Handle = new WindowInteropHelper(this).Handle;
            HwndSource.FromHwnd(_Handle).AddHook(WndProc);
            RegisterCapture();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Geometry is read under the key "Widget", the same key Window_Closing writes.
            _WidgetSettings.GetWindowGeometry("Widget", this, null);
            _SearchButtonHandler = new SearchButtonHandler(btnSearch, _WidgetSettings);
            // The termbase provider comes first, then the web providers; the saved provider name
            // picks the current one.
            _SearchButtonHandler.SetupSearchButton(_WidgetSettings.GetMainSearchProvider(), true, true);
            txtSearch.Focus();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            _WidgetSettings.SetWindowGeometry("Widget", this);
            // CurrentProvider is null when the button has no items, and nothing is saved then.
            if (_SearchButtonHandler.CurrentProvider != null)
                _WidgetSettings.SetMainSearchProvider(_SearchButtonHandler.CurrentProvider.Name);
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // Closing the widget releases the hotkey and ends the whole application.
            UnregisterHotKey(_Handle, HotKeyId);
            System.Windows.Application.Current.Shutdown();
        }

        private void txtSearch_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter in the search box behaves exactly like clicking the search button.
            if (e.Key == Key.Enter)
                btnSearch_Click(sender, e);
        }

        /// <summary>
        /// The widget's own provider searches the termbases; the others search the web.
        /// </summary>
        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            WebSearchProvider provider = _SearchButtonHandler.CurrentProvider;
            // With no provider, the termbase search runs.
            if (provider == null || provider.Name == WebSearchProvider.GARLETORProviderName)
                Search();
            else
                WebSearch(txtSearch.Text, provider, _Source, _Target);
        }

        /// <summary>
        /// Shows the settings; the indices, hotkey and mouse gesture are taken again afterwards.
        /// </summary>
        private void btnSettings_Click(object sender, RoutedEventArgs e)
        {
            // The hotkey is released while the dialog is open, so RegisterCapture can register it
            // again afterwards, with keys the dialog may have changed.
            UnregisterHotKey(_Handle, HotKeyId);
            var configuration = new ConfigurationWindow { WidgetSettings = _WidgetSettings, TerminologyAccess = _TerminologyAccess, Owner = this };
            configuration.ShowDialog();
            // The dialog may have connected or disconnected termbases, so the indices are chosen
            // again.
            SetIndices();
            RegisterCapture();
        }

        private void btnHide_Click(object sender, RoutedEventArgs e)
        {
            Hide();
        }
    }
}
