/*
 * Displays one termbase entry in a WPF user control. SetEntry wraps the entry in a WPFEntry and
 * binds it to MainEntryPanel; the Loaded handlers of the bound panels, terms and field values then
 * size the text, turn cross-references into hyperlinks and add media players. Layout changes from
 * flipping, resizing, scrolling or a media control go through ResizeRequired, which clears the
 * data context and calls SetEntry again with the same entry. Orientation and Zoom are kept as
 * properties and reported through events, and EntryChanged fires when a cross-reference opens
 * another entry. Sound and video data is written to temp files, which the finalizer deletes.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using Garletor.MultiTerm.Client.Api;
using Garletor.MultiTerm.Client.UI.WPF.Controls;
using Garletor.MultiTerm.Core.Logging;
using Garletor.MultiTerm.Core.Resources;
using Garletor.MultiTerm.Core.Utilities;
using System.Windows.Input;

namespace Garletor.MultiTerm.Widget.Application
{
    public partial class EntryViewer : UserControl
    {
        #region Private Class Variables

        private static readonly ILog _Logger = GenericLogger.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Set by IndexesPanel_Loaded and null until that panel loads, which is why the layout
        /// handlers check it before use.
        /// </summary>
        private StackPanel _IndexesPanel;
        /// <summary>
        /// The index panel that loaded most recently; SetHorizontalIndexWidth and
        /// CalculateFieldWidth act only on this one.
        /// </summary>
        private StackPanel _CurrentIndexElement;
        private Entry _Entry;
        private WPFEntry _WPFEntry;
        private Termbase _Termbase;
        /// <summary>
        /// Written by DetermineFieldContext for the TextBlock being loaded and read right after by
        /// CalculateFieldWidth.
        /// </summary>
        private bool _FieldIsInEntry;
        /// <summary>
        /// Scratch state for the field currently loading: FieldValue_Loaded resets these three, and
        /// CreateMediaControl and CreateMediaFile consume them.
        /// </summary>
        private MultiMediaType _CurrentMediaType;
        private byte[] _CurrentMediaData;
        private string _CurrentMediaName;
        private DefinitionIndex _Source;
        private DefinitionIndex _Target;
        /// <summary>
        /// Chosen by CreateMediaFile; it also serves as the key into _MediaExpandedTable.
        /// </summary>
        private string _CurrentMediaFileUrl;
        /// <summary>
        /// Only files this viewer wrote itself; the finalizer deletes them.
        /// </summary>
        private List<string> _StoredMediaFiles = new List<string>();
        /// <summary>
        /// Key of the form "PhysicalName_Id" for the last entry shown, used to tell a new entry
        /// from a redisplay.
        /// </summary>
        private string _PreviousEntry;
        /// <summary>
        /// Expanded state of media controls, keyed by media temp file path.
        /// </summary>
        private Dictionary<string, bool> _MediaExpandedTable =
            new Dictionary<string, bool>();

        #endregion


        #region Constructor

        public EntryViewer()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Deletes every temp media file this viewer wrote; a failed delete, such as a file still
        /// in use, is ignored.
        /// </summary>
        ~EntryViewer()
        {
            GenericLogger.LogFunctionEntry(_Logger);
            if (_WPFEntry != null)
            {
                _WPFEntry = null;
            }
            foreach (var fileurl in _StoredMediaFiles)
            {
                if (File.Exists(fileurl))
                {
                    try
                    {
                        File.Delete(fileurl);
                    }
                    catch { }
                }
            }
            GenericLogger.LogFunctionExit(_Logger);
        }
        #endregion


        #region Public Delegate Declarations

        /// <summary>
        /// Raised after a cross-reference has loaded another entry into this viewer.
        /// </summary>
        internal delegate void EntryChangedHandler(Entry entry, Termbase termbase);
        internal event EntryChangedHandler EntryChanged;

        internal delegate void OrientationChangedHandler(Orientation orientation);
        internal event OrientationChangedHandler OrientationChanged;

        internal delegate void ZoomChangedHandler(double value);
        internal event ZoomChangedHandler ZoomChanged;

        #endregion


        #region Public Variables

        /// <summary>
        /// Requested index layout; IndexesPanel_Loaded flips the panel whenever the loaded panel
        /// differs from it.
        /// </summary>
        internal Orientation Orientation { get; set; }
        /// <summary>
        /// Applied to the zoom slider on every SetEntry call.
        /// </summary>
        internal double Zoom { get; set; }

        #endregion


        #region Public Methods

        /// <summary>
        /// For termbase "tb" and entry 12 the key is "tb_12": showing it again, as ResizeRequired
        /// does, keeps the media expansion states, while any other entry clears them.
        /// </summary>
        public void SetEntry(Termbase termbase, Entry entry, DefinitionIndex source, DefinitionIndex target)
        {
            var newPreviousEntry = termbase.PhysicalName + "_" + entry.Id.ToString();
            if (_PreviousEntry != newPreviousEntry)
            {
                _PreviousEntry = newPreviousEntry;
                _MediaExpandedTable.Clear();
            }

            GenericLogger.LogFunctionEntry(_Logger);
            _Entry = entry;
            _WPFEntry = new WPFEntry(termbase, entry, source, target);
            _Termbase = termbase;
            _Source = source;
            _Target = target;
            // Rebinding to the new WPFEntry lets the bound content rebuild and its Loaded handlers
            // run again.
            MainEntryPanel.DataContext = _WPFEntry;

            ButtonMinus.ToolTip = SharedUi.GetTooltipContent(string.Format(ResourceLibrary.GetString("ZoomOut")));
            ButtonPlus.ToolTip = SharedUi.GetTooltipContent(string.Format(ResourceLibrary.GetString("ZoomIn")));
            LabelEntryId.ToolTip = SharedUi.GetTooltipContent(string.Format(ResourceLibrary.GetString("EntryId")));

            // The slider raises ValueChanged when this changes its value, so ZoomChanged can fire
            // from here.
            ZoomSlider.Value = Zoom;

            GenericLogger.LogFunctionExit(_Logger);
        }

        /// <summary>
        /// Loads that happen before any entry has been set are ignored.
        /// </summary>
        public void IndexesPanel_Loaded(object sender, RoutedEventArgs e)
        {
            if (_Entry == null)
            {
                return;
            }

            _IndexesPanel = sender as StackPanel;
            UpdateOrderString();

            // if we saved the state as anything other than the default, flip it on the scren
            if (_IndexesPanel.Orientation != Orientation)
            {
                // FlipButton_Click reads neither argument, so passing nulls is fine.
                FlipButton_Click(null, null);
            }
        }
        #endregion


        #region Private Methods

        /// <summary>
        /// The tooltip names the orientation the next click switches to.
        /// </summary>
        private void UpdateOrderString()
        {
            ButtonFlip.ToolTip = SharedUi.GetTooltipContent(Orientation == Orientation.Horizontal ?
                            ResourceLibrary.GetString("Index_Layout_Switch_To_Vertical_Order") :
                            ResourceLibrary.GetString("Index_Layout_Switch_To_Horizontal_Order"));
        }

        /// <summary>
        /// In horizontal layout each index panel gets its width set here as soon as it loads.
        /// </summary>
        private void IndexPanel_Loaded(object sender, RoutedEventArgs e)
        {
            _CurrentIndexElement = sender as StackPanel;

            if (_IndexesPanel != null && _IndexesPanel.Orientation == Orientation.Horizontal)
            {
                SetHorizontalIndexWidth();
            }
        }

        /// <summary>
        /// Terms are made focusable here; when one gets focus, TextBox_GotFocus selects all of its
        /// text.
        /// </summary>
        private void Term_Loaded(object sender, RoutedEventArgs e)
        {
            var term = sender as TextBox;
            if (term != null)
            {
                term.Focusable = true;
            }
        }

        /// <summary>
        /// Steps run in order: build hyperlinks, find whether the field belongs to the entry or to
        /// an index, size the text, then attach any media.
        /// </summary>
        private void FieldValue_Loaded(object sender, RoutedEventArgs e)
        {
            GenericLogger.LogFunctionEntry(_Logger);
            var textBlock = sender as TextBlock;

            // Set hyperlinks first as we may want to know the count of them in the next procedure
            var field = textBlock.DataContext as EntryField;
            // Links created here route their clicks to CrossReference_Link.
            var xRefHandler = new CrossReferenceHandler(
                                    FindResource("FieldValue") as Style,
                                    FindResource("CrossReference") as Style,
                                    CrossReference_Link);
            xRefHandler.ParseFieldContent(textBlock, field.Value);

            DetermineFieldContext(textBlock);
            // We need to keep refreshing this because the width can be different every
            // time un until we can expand to the maximum space available.
            CalculateFieldWidth(textBlock);

            _CurrentMediaType = MultiMediaType.Unknown;
            _CurrentMediaData = null;
            _CurrentMediaName = null;

            // A MultiMediaId of -1 marks a field without media; otherwise the field value is used
            // as the media name.
            if (field.MultiMediaId != -1)
            {
                _Termbase.GetMultiMedia(field.MultiMediaId, out _CurrentMediaType, out _CurrentMediaData);
                _CurrentMediaName = field.Value;
                StackPanel stackPanel = textBlock.Parent as StackPanel;

                // The media control goes into the TextBlock's parent StackPanel, next to the text.
                stackPanel.Children.Add(CreateMediaControl());
            }
            GenericLogger.LogFunctionExit(_Logger);
        }
        /// <summary>
        /// Toggles the layout, shows the icon for the other orientation, stores and reports the new
        /// value, updates the tooltip and then redraws the entry.
        /// </summary>
        private void FlipButton_Click(object sender, RoutedEventArgs e)
        {
            if (_IndexesPanel.Orientation == Orientation.Horizontal)
            {
                _IndexesPanel.Orientation = Orientation.Vertical;
                FlipButtonImage.Source = GetImageFromResources("horizontal.png");
            }
            else
            {
                _IndexesPanel.Orientation = Orientation.Horizontal;
                FlipButtonImage.Source = GetImageFromResources("vertical.png");
            }
            Orientation = _IndexesPanel.Orientation;

            if (OrientationChanged != null)
            {
                OrientationChanged(_IndexesPanel.Orientation);
            }

            UpdateOrderString();

            ResizeRequired();
        }

        /// <summary>
        /// Steps by the slider's SmallChange, and the slider keeps the value within its own range.
        /// </summary>
        private void PlusButton_Click(object sender, RoutedEventArgs e)
        {
            ZoomSlider.Value += ZoomSlider.SmallChange;
        }

        private void MinusButton_Click(object sender, RoutedEventArgs e)
        {
            ZoomSlider.Value -= ZoomSlider.SmallChange;
        }

        /// <summary>
        /// A double-click resets zoom to 1.
        /// </summary>
        private void Slider_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            ZoomSlider.Value = 1;
        }

        /// <summary>
        /// The Multiply key also resets zoom to 1.
        /// </summary>
        private void Slider_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Multiply)
            {
                ZoomSlider.Value = 1;
            }
        }

        private void Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (ZoomChanged != null)
            {
                ZoomChanged(e.NewValue);
            }
        }

        /// <summary>
        /// ScrollArea takes the control's size minus MainEntryBorder's padding and margins, and its
        /// height also loses the controls panel. For example, width 400 with padding 5 and margin 2
        /// on each side gives 386.
        /// </summary>
        private void EntryViewerWindow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (_Entry != null)
            {
                ResizeRequired();

                ScrollArea.Width = ActualWidth - MainEntryBorder.Padding.Left - MainEntryBorder.Margin.Left -
                    MainEntryBorder.Padding.Right - MainEntryBorder.Margin.Right;
                ScrollArea.Height = ActualHeight - ControlsPanel.ActualHeight - ControlsPanel.Margin.Bottom -
                    MainEntryBorder.Padding.Top - MainEntryBorder.Margin.Top -
                    MainEntryBorder.Padding.Bottom - MainEntryBorder.Margin.Bottom;
            }
        }

        /// <summary>
        /// Recorded so that a redisplay of the same entry restores this state in
        /// CreateMediaControl.
        /// </summary>
        private void MediaControl_ExpansionChanged(string mediaId, bool isExpanded)
        {
            _MediaExpandedTable[mediaId] = isExpanded;
        }

        private void ScrollArea_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Content width is the control width minus the border's horizontal padding and a
            // further 18.
            ContentPanel.Width = ActualWidth - MainEntryBorder.Padding.Left - MainEntryBorder.Padding.Right - 18;

            if (_IndexesPanel != null && _IndexesPanel.Orientation == Orientation.Horizontal)
            {
                SetHorizontalIndexWidth();
            }
        }

        private void TextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            (sender as TextBox).SelectAll();
        }

        /// <summary>
        /// The hyperlink's Tag carries the parsed reference. Entry-ID and index-and-term links are
        /// resolved in the current termbase against the source and target indexes, and web links
        /// open a browser.
        /// </summary>
        private void CrossReference_Link(object sender, RoutedEventArgs e)
        {
            GenericLogger.LogFunctionEntry(_Logger);
            var link = sender as Hyperlink;
            var reference = link.Tag as CrossReferenceHandler.CrossReferenceItem;

            _Logger.Debug("following link " + reference.Content);

            Entry entry;
            switch (reference.Type)
            {
                case CrossReferenceHandler.CrossReferenceType.EntryId:
                    entry = CrossReferenceHandler.GetReferencedEntryByNumber(_Termbase, reference.Content, _Source, _Target);
                    HandleCrossReferenceEntry(entry, reference.Content, reference.Type);
                    break;

                case CrossReferenceHandler.CrossReferenceType.IndexAndTerm:
                    entry = CrossReferenceHandler.GetReferencedEntry(_Termbase, reference.Content, _Source, _Target);
                    HandleCrossReferenceEntry(entry, reference.Content, reference.Type);
                    break;

                case CrossReferenceHandler.CrossReferenceType.Web:
                    AncillaryWindowManagement.ShowInternetBrowser(reference.Content);
                    break;
            }
            GenericLogger.LogFunctionExit(_Logger);
        }

        /// <summary>
        /// If the link does not resolve, an error is shown; otherwise the entry is displayed here
        /// and listeners are told.
        /// </summary>
        private void HandleCrossReferenceEntry(Entry entry, string link, CrossReferenceHandler.CrossReferenceType type)
        {
            if (entry == null)
            {
                ShowLinkError(link, type);

            }
            else
            {
                SetEntry(_Termbase, entry, _Source, _Target);

                if (EntryChanged != null)
                {
                    EntryChanged(entry, _Termbase);
                }
            }
        }

        /// <summary>
        /// The message detail depends on the link type. A web link shows as is, and an entry-ID
        /// link shows the text after its first colon, so "x:42" becomes "Entry Id 42". An
        /// index-and-term link leaves the detail empty.
        /// </summary>
        private void ShowLinkError(string link, CrossReferenceHandler.CrossReferenceType type)
        {
            var reference = "";

            switch (type)
            {
                case CrossReferenceHandler.CrossReferenceType.Web:
                    reference = link;
                    break;

                case CrossReferenceHandler.CrossReferenceType.EntryId:
                    var parts = link.Split(new char[] { ':' });
                    reference = "Entry Id " + parts[1];
                    break;

                default:
                    break;
            }

            AncillaryWindowManagement.ShowMessage(ResourceLibrary.GetString("Xref_Invalid"), reference);
        }

        /// <summary>
        /// The path is the temp folder plus the media name without extension, the entry id, a
        /// counter and the extension, so "clip.mp3" in entry 7 tries "clip71.mp3", then
        /// "clip72.mp3", and so on. The loop stops at the first path that is free or already holds
        /// identical bytes.
        /// </summary>
        private void CreateMediaFile()
        {
            GenericLogger.LogFunctionEntry(_Logger);

            var counter = 1;
            _CurrentMediaFileUrl = Path.GetTempPath() + Path.GetFileNameWithoutExtension(_CurrentMediaName) +
                                                  _Entry.Id + counter + Path.GetExtension(_CurrentMediaName);

            while (File.Exists(_CurrentMediaFileUrl))
            {
                var file = new FileInfo(_CurrentMediaFileUrl);
                // An existing file with the same bytes is reused as is; any other moves on to the
                // next counter.
                var same = file.Length.Equals(_CurrentMediaData.Length) && System.Linq.Enumerable.SequenceEqual(File.ReadAllBytes(_CurrentMediaFileUrl), _CurrentMediaData); //If the data is the same to the data in the new file
                if (same)
                {
                    // no need to write as we already have a file for this data
                    break;
                }
                counter++;
                _CurrentMediaFileUrl = Path.GetTempPath() + Path.GetFileNameWithoutExtension(_CurrentMediaName) +
                                                  _Entry.Id + counter + Path.GetExtension(_CurrentMediaName);
            }

            // A file is written only when the loop stopped on a free path, and only newly written
            // files are recorded for deletion.
            try
            {
                // incremented already so would be different now !
                if (!File.Exists(_CurrentMediaFileUrl))
                {
                    _Logger.Debug("Creating file: " + _CurrentMediaFileUrl);
                    BinaryWriter bw = new BinaryWriter(new FileStream(_CurrentMediaFileUrl, FileMode.Create));
                    bw.Write(_CurrentMediaData);
                    bw.Close();
                    _StoredMediaFiles.Add(_CurrentMediaFileUrl);
                }
            }
            catch 
            {
                System.Windows.MessageBox.Show("There has been an error with the media player, please restart the app");
            }

            GenericLogger.LogFunctionExit(_Logger);
        }

        /// <summary>
        /// Every control goes in grid column 2 and reports expansion and resize back to this
        /// viewer. Only video, movie and sound get data, with any earlier expanded state restored
        /// before SetMedia; images and unknown types get an empty control.
        /// </summary>
        private MediaControl CreateMediaControl()
        {
            GenericLogger.LogFunctionEntry(_Logger);

            var control = new MediaControl();
            Grid.SetColumn(control, 2);
            control.ExpansionChanged += MediaControl_ExpansionChanged;
            control.ResizeRequired += ResizeRequired;

            switch (_CurrentMediaType)
            {
                case MultiMediaType.Video:
                case MultiMediaType.Movie:
                case MultiMediaType.Sound:
                    CreateMediaFile();
                    if (_MediaExpandedTable.ContainsKey(_CurrentMediaFileUrl))
                    {
                        control.IsMediaExpanded = _MediaExpandedTable[_CurrentMediaFileUrl];
                    }
                    control.SetMedia(_CurrentMediaData, _CurrentMediaType, _CurrentMediaFileUrl);
                    break;

                case MultiMediaType.Unknown:
                    break;

                case MultiMediaType.Image:
                    break;
            }
            GenericLogger.LogFunctionExit(_Logger);
            return control;
        }

        /// <summary>
        /// Walks up the visual tree: the nearest Border named EntryBorder marks an entry-level
        /// field, and IndexesBorder marks an index field. If neither is found, the result is false.
        /// </summary>
        private void DetermineFieldContext(DependencyObject obj)
        {
            _FieldIsInEntry = false;
            while (obj != null)
            {
                obj = VisualTreeHelper.GetParent(obj);
                if (obj == null) break;

                if (obj is Border)
                {
                    var border = obj as Border;
                    if (border.Name == "EntryBorder")
                    {
                        _FieldIsInEntry = true;
                        return;
                    }
                    if (border.Name == "IndexesBorder")
                    {
                        _FieldIsInEntry = false;
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Width runs from the text's left edge to the parent's right edge, with a minimum of 65,
        /// and then 15 is taken off. With a parent of 300 and X at 100 this gives 185; with X at
        /// 260 it gives 50. A horizontal index uses the Width set by SetHorizontalIndexWidth rather
        /// than ActualWidth.
        /// </summary>
        private void CalculateFieldWidth(TextBlock textBlock)
        {
            GenericLogger.LogFunctionEntry(_Logger);
            FrameworkElement parent;
            double parentWidth;
            if (_FieldIsInEntry)
            {
                parent = EntryFieldList;
                parentWidth = parent.ActualWidth;
            }
            else
            {
                parent = _CurrentIndexElement;
                if (_IndexesPanel != null && _IndexesPanel.Orientation == Orientation.Horizontal)
                {
                    parentWidth = parent.Width;
                }
                else
                {
                    parentWidth = parent.ActualWidth;
                }
            }

            var position = textBlock.TranslatePoint(new System.Windows.Point(0, 0), parent);
            var width = parentWidth - position.X;
            // Consider variable-width fonts and small widths and allow
            // for extra just in case: 3x the width of the letter "W"!
            if (width < 65)
            {
                width = 65;
            }

            textBlock.Width = width - 15;
            GenericLogger.LogFunctionExit(_Logger);
        }

        /// <summary>
        /// Builds a pack URI into the Images folder of the assembly holding this control.
        /// </summary>
        private BitmapSource GetImageFromResources(string name)
        {
            GenericLogger.LogFunctionEntry(_Logger);
            var assemblyName = Assembly.GetAssembly(this.GetType()).GetName().Name;
            var uriString = "pack://application:,,,/" + assemblyName + ";component/Images/" + name;
            var uri = new Uri(uriString, UriKind.Absolute);
            BitmapSource source = new BitmapImage(uri);
            GenericLogger.LogFunctionExit(_Logger);
            return source;
        }

        /// <summary>
        /// Also handles MediaControl.ResizeRequired, so a media control can trigger a full
        /// redisplay.
        /// </summary>
        private void ResizeRequired()
        {
            // setting the data context to null forces the window to resize
            MainEntryPanel.DataContext=null;
            SetEntry(_Termbase, _Entry, _Source, _Target);
        }

        /// <summary>
        /// Each index takes half of the usable width plus 3: a panel 600 wide with padding of 5 and
        /// 5 and margins of 4 and 4 gives (600 - 10 - 16) / 2 + 3 = 290.
        /// </summary>
        private void SetHorizontalIndexWidth()
        {
            // get a value for the index based on the width of the flipped panel less the padding on the two index borders
            var width = (_IndexesPanel.ActualWidth - IndexesBorder.Padding.Left -
                         IndexesBorder.Padding.Right - 2 * (_CurrentIndexElement.Margin.Left +
                                                            _CurrentIndexElement.Margin.Right)) / 2 + 3;
            _CurrentIndexElement.Width = width;
        }

        #endregion

    }
}
