#region Using directives

using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Garletor.MultiTerm.Client.Api;
using Garletor.MultiTerm.Client.UI.WPF.Controls;
using Garletor.MultiTerm.Core.Logging;
using WpfMediaBrushes = System.Windows.Media.Brushes;
using Forms = System.Windows.Forms;
using WinKeys = System.Windows.Forms.Keys;


#endregion

namespace Garletor.MultiTerm.Widget.Application
{
    /// <summary>
    /// Interaction logic for ConfigurationWindow.xaml
    /// </summary>
    public partial class ConfigurationWindow
    {
        // Mouse button codes stored in the widget settings
        private const int LeftMouseButtonCode = 1;
        private const int RightMouseButtonCode = 2;

        /// <summary>
        /// The logger is named after the declaring type that is found at runtime.
        /// </summary>
        private static readonly log4net.ILog _Logger = GenericLogger.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        // Where we will store the widget's hotkey as it's not a UI element
        private Forms.Keys _HotKeyCode;
        // Will hold hold a WidgetSettings object
        private WidgetSettings _WidgetSettings;

        /// <summary>
        /// Must be assigned before the window loads, since PopulateIndices and
        /// PopulateConnectedTermbases dereference it directly.
        /// </summary>
        internal TerminologyAccess TerminologyAccess;

        /// <summary>
        /// Only translate the magic string once
        /// </summary>
        private readonly String NoOpenTermbases = Garletor.MultiTerm.Core.Resources.ResourceLibrary.GetString("NoOpenTermbases");

        // Command used to close the window with the Escape key
        private readonly RoutedCommand ConfigurationCloseCommand = new RoutedCommand();

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        public ConfigurationWindow()
        {
            InitializeComponent();

            // Set up the key handling
            ConfigureShortcutKeyHandling();
            // Configure escape to close the window
            CommandBindings.Add(new CommandBinding(ConfigurationCloseCommand, OnHideClick));
            // Escape is bound through a command rather than IsCancel, so it closes the window
            // through OnHideClick without showing the owner again.
            ConfigurationCloseCommand.InputGestures.Add(new KeyGesture(Key.Escape));
            // Configure the tooltips on-the-fly
            // (they can't be easily localised in XAML)

            // Indices
            cmbSourceIndex.ToolTip = SharedUi.GetTooltipContent(String.Format(Garletor.MultiTerm.Core.Resources.ResourceLibrary.GetString("Widget_Tip_Source")));
            // The label and its control share each tooltip, so hovering over either one shows the
            // same help.
            SourceIndexLabel.ToolTip = SharedUi.GetTooltipContent(String.Format(Garletor.MultiTerm.Core.Resources.ResourceLibrary.GetString("Widget_Tip_Source")));
            cmbTargetIndex.ToolTip = SharedUi.GetTooltipContent(String.Format(Garletor.MultiTerm.Core.Resources.ResourceLibrary.GetString("Widget_Tip_Target")));
            TargetIndexLabel.ToolTip = SharedUi.GetTooltipContent(String.Format(Garletor.MultiTerm.Core.Resources.ResourceLibrary.GetString("Widget_Tip_Target")));
            // Results length
            spinSearchResultsLength.ToolTip = SharedUi.GetTooltipContent(String.Format(Garletor.MultiTerm.Core.Resources.ResourceLibrary.GetString("Widget_Tip_MaxHits")));
            SearchResultsLengthLabel.ToolTip = SharedUi.GetTooltipContent(String.Format(Garletor.MultiTerm.Core.Resources.ResourceLibrary.GetString("Widget_Tip_MaxHits")));
            // Hotkey control
            windowsFormsHost1.ToolTip = SharedUi.GetTooltipContent(String.Format(Garletor.MultiTerm.Core.Resources.ResourceLibrary.GetString("Widget_Tip_Hotkey")));
            OpenLabel.ToolTip = SharedUi.GetTooltipContent(String.Format(Garletor.MultiTerm.Core.Resources.ResourceLibrary.GetString("Widget_Tip_Hotkey")));
            // Mouse gesture
            modifierKeyCombo.ToolTip = SharedUi.GetTooltipContent(String.Format(Garletor.MultiTerm.Core.Resources.ResourceLibrary.GetString("Widget_Tip_MouseGesture")));
            mouseButtonCombo.ToolTip = SharedUi.GetTooltipContent(String.Format(Garletor.MultiTerm.Core.Resources.ResourceLibrary.GetString("Widget_Tip_MouseGesture")));
            MouseLabel.ToolTip = SharedUi.GetTooltipContent(String.Format(Garletor.MultiTerm.Core.Resources.ResourceLibrary.GetString("Widget_Tip_MouseGesture")));
            // Autosearch
            chkAutoSearch.ToolTip = SharedUi.GetTooltipContent(String.Format(Garletor.MultiTerm.Core.Resources.ResourceLibrary.GetString("Widget_Tip_Autosearch")));
            AutoSearchLabel.ToolTip = SharedUi.GetTooltipContent(String.Format(Garletor.MultiTerm.Core.Resources.ResourceLibrary.GetString("Widget_Tip_Autosearch")));
            // Font Size
            FontSlider.ToolTip = SharedUi.GetTooltipContent(String.Format(Garletor.MultiTerm.Core.Resources.ResourceLibrary.GetString("Widget_Tip_FontSize")));
            FontSizeLabel.ToolTip = SharedUi.GetTooltipContent(String.Format(Garletor.MultiTerm.Core.Resources.ResourceLibrary.GetString("Widget_Tip_FontSize")));
            // Termbase List
            connectedTbItems.ToolTip = SharedUi.GetTooltipContent(String.Format(Garletor.MultiTerm.Core.Resources.ResourceLibrary.GetString("Widget_Tip_Termbases")));
            ConnectedTermbasesLabel.ToolTip = SharedUi.GetTooltipContent(String.Format(Garletor.MultiTerm.Core.Resources.ResourceLibrary.GetString("Widget_Tip_Termbases")));
            // Close Button
            btnHide.ToolTip = SharedUi.GetTooltipContent(String.Format(Garletor.MultiTerm.Core.Resources.ResourceLibrary.GetString("Hide")));
        }

        #endregion

        #region  Event Handlers

        #region Window Load and Close

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                GenericLogger.LogFunctionEntry(_Logger);
                PopulateShortcutKey();

                PopulateIndices();
                PopulateConnectedTermbases();
                PopulateAutoSearch();
                PopulateMouseActionDropdowns();

                // Geometry is restored before the visibility check, so a position saved for a
                // monitor that is no longer connected is pulled back on screen.
                WidgetSettings.GetWindowGeometry("Configuration", this, Owner);
                // Setting the slider value raises FontSlider_ValueChanged, which refreshes the
                // preview at the stored scale.
                FontSlider.Value = _WidgetSettings.GetFontSize();

                SharedUi.EnsureWindowVisibility(this);
                GenericLogger.LogFunctionExit(_Logger);
            }
            catch (Exception exception)
            {
                if (_Logger.IsDebugEnabled) _Logger.Debug(MethodBase.GetCurrentMethod().Name + " : " + exception);
                // Display message for user
                String errorMessage = Garletor.MultiTerm.Core.Resources.ResourceLibrary.GetString("ErrorStartingWidgetSettingsText");
                // If the failure came from _WidgetSettings being null, this line throws again
                // inside the catch block.
                errorMessage = String.Format(errorMessage, _WidgetSettings.SettingsPath);
                AncillaryWindowManagement.ShowError(errorMessage,
                                                    Garletor.MultiTerm.Core.Resources.ResourceLibrary.GetString(
                                                        "ErrorStartingWidgetSettingsCaption"), exception);
            }
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Geometry is saved on every close path, including cancel and Escape, under the same
            // key that Window_Loaded reads.
            WidgetSettings.SetWindowGeometry("Configuration", this);
        }

        #endregion

        #region Shortcut key handling

        // Set up non-UI element handlers for shortcut key functionality
        private void ConfigureShortcutKeyHandling()
        {
            // For the shortcut key, use the WPF textbox's view of the underlying
            // WinForms control to allow us to capture key events. The ordinary WPF
            // control doesn't allow us to do this, as it capture the raw keydown events
            // and filter them before the KeyDown event is raised.
            txtGlobalHotkeyHidden.KeyDown += txtGlobalHotkey_KeyDown;

            // WPF doesn't provide a control which doesn't lose focus when the user hits
            // Alt or F10; we wrote one but found it's identical to WPF's. 
            // The WinForms one is ok, but refuses to behave nicely with WPF.
            // What will happen is when you click on the textbox, the WinForms textbox takes
            // focus but the UI shows the WPF one as having focus (with blue outline).
            // So instead of that, we use the WinForms one, and manage it to make it look like
            // a WPF one, by setting and clearing the background colour.
            // If you're ever not sure which one has focus, hit F10 or Windows key to see.
            txtGlobalHotkeyHidden.GotFocus += txtGlobalHotkeyHidden_GotFocus;
            txtGlobalHotkeyHidden.LostFocus += txtGlobalHotkeyHidden_LostFocus;
            txtGlobalHotkeyHidden.TextChanged += txtGlobalHotkeyHidden_TextChanged;
        }

        private void txtGlobalHotkeyHidden_TextChanged(object sender, EventArgs e)
        {
            // Persist the string value of the control into the WPF one, for screen display
            txtGlobalHotkey.Text = txtGlobalHotkeyHidden.Text;
        }

        private void txtGlobalHotkeyHidden_LostFocus(object sender, EventArgs e)
        {
            // Clear the UI flag marking it as having focus
            txtGlobalHotkey.Background = SystemColors.WindowBrush;
        }

        private void txtGlobalHotkeyHidden_GotFocus(object sender, EventArgs e)
        {
            // Set the UI flag marking it as having focus
            txtGlobalHotkey.Background = WpfMediaBrushes.LemonChiffon;
        }

        /// <summary>
        /// Runs on the hidden WinForms textbox, so e.KeyData still carries the modifier bits (e.g.
        /// Ctrl+Shift+K) that the WPF textbox would have filtered out. Delete or Backspace alone
        /// clears only the displayed text and leaves _HotKeyCode unchanged; OK then refuses the
        /// empty text, so a cleared hotkey is never saved.
        /// </summary>
        private void txtGlobalHotkey_KeyDown(object sender, Forms.KeyEventArgs e)
        {
            // Let the user clear the hotkey easily
            if (e.KeyData == WinKeys.Delete || e.KeyData == WinKeys.Back)
            {
                txtGlobalHotkeyHidden.Text = "";
            }
            else if (IsValidCombination(e.KeyCode))
            {
                // Keycombo is valid
                Forms.KeysConverter keycombo = new Forms.KeysConverter();
                // Set the textbox's string value to reflect the keycombo
                txtGlobalHotkeyHidden.Text = keycombo.ConvertToString(e.KeyData);
                // Store the raw numeric code for this keycombo
                _HotKeyCode = e.KeyData;
            }
        }

        // Check that key combination is a valid one supported by OS
        // Note that F1 is accepted as it provides context-sensitive help - see MSDN on RegisterHotKey()
        private bool IsValidCombination(WinKeys keyCode)
        {
            // ...single keyups for non-char keys we don't want to allow
            if (keyCode == WinKeys.LWin || keyCode == WinKeys.RWin ||
                keyCode == WinKeys.RMenu || // Right-alt
                keyCode == WinKeys.BrowserBack || keyCode == WinKeys.BrowserFavorites ||
                keyCode == WinKeys.BrowserForward || keyCode == WinKeys.BrowserHome ||
                keyCode == WinKeys.BrowserRefresh || keyCode == WinKeys.BrowserSearch ||
                keyCode == WinKeys.BrowserStop || keyCode == WinKeys.Capital ||
                keyCode == WinKeys.LaunchApplication1 || keyCode == WinKeys.LaunchApplication2 ||
                keyCode == WinKeys.LaunchMail || keyCode == WinKeys.MediaNextTrack ||
                keyCode == WinKeys.MediaPlayPause || keyCode == WinKeys.MediaPreviousTrack ||
                keyCode == WinKeys.MediaStop ||
                keyCode == WinKeys.NumLock || keyCode == WinKeys.Pause || keyCode == WinKeys.Play ||
                keyCode == WinKeys.Snapshot || keyCode == WinKeys.Sleep ||
                keyCode == WinKeys.VolumeDown || keyCode == WinKeys.VolumeMute || keyCode == WinKeys.VolumeUp ||
                keyCode == WinKeys.Scroll)
            {
                // Lock, media, browser and Windows keys are refused as hotkeys even when modifiers
                // are held, because this check comes before the modifier test.
                return false;
            }

            // Check for funckeys; only allowed solo in this quick-and-dirty hotkey control
            if (keyCode == WinKeys.F1 || keyCode == WinKeys.F2 || keyCode == WinKeys.F3 || keyCode == WinKeys.F4 ||
                keyCode == WinKeys.F5 || keyCode == WinKeys.F6 || keyCode == WinKeys.F7 || keyCode == WinKeys.F8 ||
                keyCode == WinKeys.F9 || keyCode == WinKeys.F10 || keyCode == WinKeys.F11 || keyCode == WinKeys.F12 ||
                keyCode == WinKeys.F13 || keyCode == WinKeys.F14 || keyCode == WinKeys.F15 || keyCode == WinKeys.F16 ||
                keyCode == WinKeys.F17 || keyCode == WinKeys.F18 || keyCode == WinKeys.F19 || keyCode == WinKeys.F20 ||
                keyCode == WinKeys.F21 || keyCode == WinKeys.F22 || keyCode == WinKeys.F23 || keyCode == WinKeys.F24)
            {
                return true;
            }

            // A lone Ctrl, Alt or Shift press arrives here as its own KeyCode while the user is
            // still building a combination; rejecting it keeps the text from showing just a
            // modifier.
            if (keyCode == WinKeys.ControlKey || keyCode == WinKeys.Menu || keyCode == WinKeys.ShiftKey)
                return false;

            // Other keys need at least Ctrl or Alt as modifier
           if (Forms.Control.ModifierKeys == WinKeys.Control || Forms.Control.ModifierKeys == WinKeys.Alt ||
                Forms.Control.ModifierKeys == (WinKeys.Control | WinKeys.Alt) ||
                Forms.Control.ModifierKeys == (WinKeys.Shift | WinKeys.Control) ||
                Forms.Control.ModifierKeys == (WinKeys.Shift | WinKeys.Alt) ||
                Forms.Control.ModifierKeys == (WinKeys.Shift | WinKeys.Control | WinKeys.Alt))
            {
                return true;
            }

            return false;
        }

        #endregion

        internal WidgetSettings WidgetSettings
        {
            get
            {
               return _WidgetSettings;
            }
            set
            {
                _WidgetSettings = value;
                // The setter loads the stored hotkey straight away, so it has to be assigned
                // before the window loads; PopulateShortcutKey and every Populate call read
                // _WidgetSettings with no null check.
                _HotKeyCode = _WidgetSettings.GetGlobalHotKey();
            }
        }

        private void ValidateWidgetSettings()
        {
        }

        #region Hotkey handling methods

        // Persist the keycombo from the hotkey control into the global textbox
        private void PopulateShortcutKey()
        {
            // A keycode object to marshal the keycombo display string
            Forms.KeysConverter keycombo = new Forms.KeysConverter();
            // Populate the hidden hotkey control with the stored keycombo
            txtGlobalHotkeyHidden.Text = keycombo.ConvertToString(_HotKeyCode);
        }

        #endregion

        private void OnClickOK(object sender, RoutedEventArgs e)
        {
            GenericLogger.LogFunctionEntry(_Logger);

            if (IsShortcutKeyValid())
            {
                // DialogResult is set before the settings are written, so any exception thrown
                // while saving still leaves the caller with a true result.
                DialogResult = true;

                //Set the Widget HotKey setting
                _WidgetSettings.SetGlobalHotKey(_HotKeyCode);
                // The spin value is stored as an Int32; Convert.ToInt32 rounds a fractional value
                // to even.
                _WidgetSettings.SetSearchResultsLength(Convert.ToInt32(spinSearchResultsLength.GetSpinLength()));
                _WidgetSettings.SetAutoSearchEnabled(Convert.ToBoolean(chkAutoSearch.IsChecked));

                // Set the Index details        

                // Set the source index 
                // Get the selected value from the drop down list 
                if (cmbSourceIndex.SelectedItem != null)
                {
                    var selectedSourceIndex = _WidgetSettings.GetIndexFromLabel(cmbSourceIndex.SelectedItem.ToString(), TerminologyAccess);
                    _WidgetSettings.SetIndex(IndexType.SourceIndex, selectedSourceIndex);
                }

                // Set the target index 
                // Get the selected value from the drop down list 
                if (cmbTargetIndex.SelectedItem != null)
                {
                    var selectedTargetIndex = _WidgetSettings.GetIndexFromLabel(cmbTargetIndex.SelectedItem.ToString(), TerminologyAccess);
                    _WidgetSettings.SetIndex(IndexType.TargetIndex, selectedTargetIndex);
                }

                // A stored code that matches none of the items leaves its combo without a
                // selection; the stored code is then kept.
                if (mouseButtonCombo.SelectedItem != null)
                    _WidgetSettings.SetMouseButtonActivation(((MouseActionComboItem)mouseButtonCombo.SelectedItem).ItemData);
                if (modifierKeyCombo.SelectedItem != null)
                    _WidgetSettings.SetMouseKeyActivation(((MouseActionComboItem)modifierKeyCombo.SelectedItem).ItemData);
                _WidgetSettings.SetFontSize(FontSlider.Value);
                
                Close();
            }
            else
            {
                // Focus goes to the read-only WPF textbox; windowsFormsHost1_GotFocus redirects
                // keyboard input to the hidden WinForms one.
                txtGlobalHotkey.Focus();
            }
            GenericLogger.LogFunctionExit(_Logger);
        }

        private void OnClickCancel(object sender, RoutedEventArgs e)
        {
            GenericLogger.LogFunctionEntry(_Logger);

            ValidateWidgetSettings();
            // Hide the window
            Close();
            // Restore the widget window
            if (Owner != null && Owner.IsLoaded)
            {
                Owner.Show();
            }
            GenericLogger.LogFunctionExit(_Logger);
        }

        private void OnHideClick(object sender, RoutedEventArgs e)
        {
            GenericLogger.LogFunctionEntry(_Logger);

            ValidateWidgetSettings();
            // Hide the window
            Close();
            GenericLogger.LogFunctionExit(_Logger);
        }

        #region Title bar responsiveness

        private void TitleBarMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // With WindowStyle None and NoResize, double-clicking the custom title bar still
            // toggles maximize; any other press starts a drag. DragMove must run while the left
            // button is down, which holds for this handler.
            if (e.ClickCount >= 2 && e.LeftButton == MouseButtonState.Pressed)
            {
                if (WindowState == WindowState.Maximized)
                    WindowState = WindowState.Normal;
                else if (WindowState == WindowState.Normal)
                    WindowState = WindowState.Maximized;
            }
            else
            {
                // Move the window.
                DragMove();
            }
        }

        #endregion

        #region Populate functions

        private void PopulateMouseActionDropdowns()
        {
            // Get the stored mouse keyboard activation code
            int controlKeyCode = _WidgetSettings.GetMouseKeyActivation();
            // Fill the Modifier dropdown
            // Suppress Ctrl+Shift+Alt
            modifierKeyCombo.Items.Add(new MouseActionComboItem(
                (int)ModifierKeys.Control,
                Garletor.MultiTerm.Core.Resources.ResourceLibrary.GetString("CtrlKey")));
            // Each selection is made right after its item is added, because SelectedIndex only
            // works once that index exists. Only Control, Shift and Alt are offered, so a stored
            // combination such as Ctrl+Shift selects nothing.
            if (controlKeyCode == (int)ModifierKeys.Control)
                modifierKeyCombo.SelectedIndex = 0;

            modifierKeyCombo.Items.Add(new MouseActionComboItem(
                (int)ModifierKeys.Shift,
                Garletor.MultiTerm.Core.Resources.ResourceLibrary.GetString("ShiftKey")));
            if (controlKeyCode == (int)ModifierKeys.Shift)
                modifierKeyCombo.SelectedIndex = 1;

            modifierKeyCombo.Items.Add(new MouseActionComboItem(
                (int)ModifierKeys.Alt,
                Garletor.MultiTerm.Core.Resources.ResourceLibrary.GetString("AltKey")));
            if (controlKeyCode == (int)ModifierKeys.Alt)
                modifierKeyCombo.SelectedIndex = 2;

            int hookCode = _WidgetSettings.GetMouseButtonActivation();
            // These codes, 1 for left and 2 for right, are the values written back to the
            // settings. They are stored as their own constants and are not WPF MouseButton values.
            mouseButtonCombo.Items.Add(new MouseActionComboItem(
                LeftMouseButtonCode,
                Garletor.MultiTerm.Core.Resources.ResourceLibrary.GetString("LeftMouseButton")));
            if (hookCode == LeftMouseButtonCode)
                mouseButtonCombo.SelectedIndex = 0;

            mouseButtonCombo.Items.Add(new MouseActionComboItem(
                RightMouseButtonCode,
                Garletor.MultiTerm.Core.Resources.ResourceLibrary.GetString("RightMouseButton")));
            if (hookCode == RightMouseButtonCode)
                mouseButtonCombo.SelectedIndex = 1;
        }


        /// <summary>
        /// This method collects the indices from the connected termbases and populates the dropdown lists
        /// The index list is populated from: garletor.multiterm.client.api.connectedtermbases.indicesreadable  
        /// </summary>      
        private void PopulateIndices()
        {
            GenericLogger.LogFunctionEntry(_Logger);

            List<DefinitionIndex> definitionIndices = new List<DefinitionIndex>();
            foreach (Termbase tb in TerminologyAccess.ConnectedTermbases)
            {
                foreach (DefinitionIndex indice in tb.IndicesReadable)
                {
                    definitionIndices.Add(indice);
                }
            }

            // Sorting before de-duplication means the first label kept for each index follows
            // DefinitionIndex's ordering, not the order of the termbases. Only labels go into the
            // combos, so two indices with the same label become one entry.
            definitionIndices.Sort();

            // Ensure that there is only one instance of each index in the combo box list 
            // Bug 561: Hiding Target only indices from the Source index
            cmbSourceIndex.Items.Clear();
            cmbTargetIndex.Items.Clear();
            foreach (var definitionIndex in definitionIndices)
            {
                // Target-only indices are left out of the source list but still appear in the
                // target list.
                if (!cmbSourceIndex.Items.Contains(definitionIndex.Label)
                    && definitionIndex.TargetOnly == false)
                {
                    cmbSourceIndex.Items.Add(definitionIndex.Label);
                }

                if (!cmbTargetIndex.Items.Contains(definitionIndex.Label))
                {
                    cmbTargetIndex.Items.Add(definitionIndex.Label);
                }
            }

            PopulateIndexDropDown(IndexType.SourceIndex, cmbSourceIndex);
            PopulateIndexDropDown(IndexType.TargetIndex, cmbTargetIndex);

            GenericLogger.LogFunctionExit(_Logger);
        }

        /// <summary>
        /// Set the Indices drop down list values
        /// </summary>        
        private void PopulateIndexDropDown(IndexType indexType, ComboBox comboBox)
        {
            GenericLogger.LogFunctionEntry(_Logger);

            // The saved index is compared by label, so an index that is no longer offered by any
            // connected termbase falls back to the first entry. An empty list leaves nothing
            // selected, and OK then skips saving that index.
            var savedIndex = _WidgetSettings.GetIndex(indexType, TerminologyAccess);
            // If the saved index label is still present, select it
            if (savedIndex != null && comboBox.Items.Contains(savedIndex.Label))
            {
                // SelectedValue matches the label because the items are plain strings with no
                // SelectedValuePath set.
                comboBox.SelectedValue = savedIndex.Label;
            }
            // Otherwise, or if nothing was selected, select the first item
            else if (comboBox.Items.Count > 0)
            {
                comboBox.SelectedIndex = 0;
            }

            GenericLogger.LogFunctionExit(_Logger);
        }


        /// <summary>
        /// This method collects the connected termbases and populates the connected termbase list display
        /// </summary>      
        private void PopulateConnectedTermbases()
        {
            GenericLogger.LogFunctionEntry(_Logger);
            // Get the connected termbases
            ReadOnlyCollection<Termbase> termbasesConnected = TerminologyAccess.ConnectedTermbases;

            // Populate the connected termbases if there are any
            if (termbasesConnected.Count > 0)
            {
                // Remove the "no TBs open" text
                connectedTbItems.Items.Clear();

                // Add connected Termbase name
                foreach (Termbase termbase in termbasesConnected.ToList())
                {
                    connectedTbItems.Items.Add(termbase.Name);
                }
            }
            else
            {
                // Both branches clear the list first, so calling this again after termbase
                // selection never duplicates entries.
                connectedTbItems.Items.Clear();
                connectedTbItems.Items.Add(NoOpenTermbases);
            }
            GenericLogger.LogFunctionExit(_Logger);
        }

        private void PopulateAutoSearch()
        {
            GenericLogger.LogFunctionEntry(_Logger);
            chkAutoSearch.IsChecked = _WidgetSettings.IsAutoSearchEnabled();
            GenericLogger.LogFunctionExit(_Logger);
        }

        #endregion

        private bool IsShortcutKeyValid()
        {
            // The check uses the displayed text rather than _HotKeyCode, so a cleared box blocks
            // OK even though the previous code is still held in the field.
            if (String.IsNullOrEmpty(txtGlobalHotkey.Text))
            {
                AncillaryWindowManagement.ShowError(Garletor.MultiTerm.Core.Resources.ResourceLibrary.
                                                        GetString("InvalidShortcutKeyText"),
                                                    Garletor.MultiTerm.Core.Resources.ResourceLibrary.GetString(
                                                        "InvalidShortcutKeyCaption"));
                return false;
            }

            return true;
        }

        private void spinSearchResultsLength_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs on the spin control's own Loaded event, which may come before or after
            // Window_Loaded; it relies only on _WidgetSettings having been assigned before the
            // window is shown.
            spinSearchResultsLength.UpdateNumericText(_WidgetSettings.GetSearchResultsLength().ToString());
        }

        private void windowsFormsHost1_GotFocus(object sender, RoutedEventArgs e)
        {
            // The check on Focused stops the loop that would occur when Focus() raises GotFocus on
            // the host again. The highlight is applied by hand because WPF does not show focus for
            // the hosted control.
            if (!txtGlobalHotkeyHidden.Focused)
            {
                txtGlobalHotkeyHidden_GotFocus(sender, e);
                txtGlobalHotkeyHidden.Focus();
            }
        }

        #region Termbase selection

        private void btnSelectTermbases_Click(object sender, RoutedEventArgs e)
        {
            // The selection dialog can change the connected termbases, so both lists are rebuilt
            // afterwards. PopulateIndices clears the combos and selects the saved index again,
            // which drops any choice not yet saved.
            AncillaryWindowManagement.ShowTermbaseSelection(this, _WidgetSettings, TerminologyAccess);
            PopulateIndices();
            PopulateConnectedTermbases();
        }

        #endregion

     

        private void FontSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Live update
            var control = sender as Slider;
            // ValueChanged can fire while the XAML is still being parsed, before FontExample
            // exists, hence the null test. With the slider range of 0.5 to 3 in steps of 0.25, a
            // scale of 1.5 on the 11-point default gives 16.5.
            if (FontExample != null)
            {
                // Here sender is always FontSlider, so the cast from sender cannot yield null.
                FontExample.FontSize = Constants.DefaultControlFontSize * control.Value;
            }
        }
        #endregion
    }    
}
