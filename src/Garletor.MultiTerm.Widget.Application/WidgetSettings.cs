/*
 * Persists the widget's user settings as attributes in the XML document held by the base class.
 * Most settings are one element per setting, with named attributes directly under the root. Typed
 * getters and setters convert to and from strings and go through GetValue and SetValue, which
 * share a lock, create missing elements and save the whole file on every write; a getter that
 * finds nothing writes its default first. Index choices are stored as labels and resolved against
 * the connected termbases of a TerminologyAccess, and the local and server termbase lists are
 * rewritten wholesale from it. Window positions are stored per window name and can be re-centred
 * on a parent when restored.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Xml.Linq;
using Garletor.MultiTerm.Client.Api;
using Garletor.MultiTerm.Client.UI.WPF.Controls;
using Garletor.MultiTerm.Core.Logging;
using Garletor.MultiTerm.Widget.Application.Properties;
using Keys = System.Windows.Forms.Keys;
using Orientation = System.Windows.Controls.Orientation;

namespace Garletor.MultiTerm.Widget.Application
{
    internal class WidgetSettings : WidgetSettingsBase
    {
        /// <summary>
        /// Supplies the list returned by GetWebSearchProviders; this class does not write it to the
        /// XML document.
        /// </summary>
        private WidgetSearchProviders _SearchProviders = new WidgetSearchProviders();
        /// <summary>
        /// Taken only by GetValue and SetValue; C# locks are re-entrant, so GetValue can call
        /// SetValue while holding it. The index and termbase methods modify the document without
        /// taking it.
        /// </summary>
        private object _Lock = new object();
        
        /// <summary>
        /// Element and attribute names used in the settings XML; renaming any of these strings
        /// makes previously saved values unreachable, and the getters would then write their
        /// defaults again.
        /// </summary>
        private const string _AutoSearch = "AutoSearch"; 
        private const string _Connected = "Connected";
        private const string _Direction = "Direction";
        private const string _Enabled = "Enabled";
        private const string _GlobalHotKey = "GlobalHotKey";
        private const string _IndexLabel = "IndexLabel";
        private const string _IndexOrientation = "IndexOrientation";
        private const string _KeyCode = "KeyCode";
        private const string _Length = "Length";
        private const string _LocalRepository = "LocalRepository";
        private const string _PhysicalName = "PhysicalName";
        private const string _Pixel = "Pixel";
        private const string _ResultListWidth = "ResultListWidth";
        private const string _SearchResults = "SearchResults";
        private const string _Server = "Server";
        private const string _ServerRepositories = "ServerRepositories";
        private const string _Termbase = "Termbase";
        private const string _Window_Prefix = "Window_";
        /// <summary>
        /// The stored element names (MainSearchDefault, ResultsSearchDefault) differ from the
        /// constant names; the file contains the strings, not the identifiers.
        /// </summary>
        private const string _MainSearchProvider = "MainSearchDefault";
        private const string _ResultsSearchProvider = "ResultsSearchDefault";
        private const string _Name = "Name"; 
        private const string _MouseButtonActivation = "MouseButtonActivation"; 
        private const string _MouseKeyActivation = "MouseKeyActivation"; 
        private const string _Value = "Value"; 
        private const string _FontSize = "FontSize"; 
        private const string _Zoom = "Zoom"; 
 

        #region Public MultiTerm Settings public methods
        // Index                 
        internal DefinitionIndex GetIndex(IndexType indexType, TerminologyAccess terminologyAccess)
        {
            _Logger.LogFunctionEntry();
            string indexLabel = null;
            // Searches the whole document, not only the direct children of the root, for an
            // element named SourceIndex or TargetIndex, and uses the first one's IndexLabel
            // attribute; a missing element or attribute leaves the label null.
            IEnumerable<XElement> index = _XmlDocument.Descendants(indexType.ToString(CultureInfo.InvariantCulture));
            if (index != null && index.Count() > 0 && index.ElementAt(0) != null && index.ElementAt(0).Attribute(_IndexLabel) != null)
            {
                indexLabel = index.ElementAt(0).Attribute(_IndexLabel).Value;
            }
            // A null label, or one that no connected index carries, yields null, so callers treat
            // null as no usable index.
            DefinitionIndex definitionIndex = GetIndexFromLabel(indexLabel, terminologyAccess);
            _Logger.LogFunctionExit();
            return definitionIndex;
        }

        /// <summary>
        /// Scans the connected termbases in order and returns the first readable index whose Label
        /// equals the text exactly (case-sensitive string equality); if two termbases share a
        /// label, the one listed first wins.
        /// </summary>
        internal DefinitionIndex GetIndexFromLabel(string index, TerminologyAccess terminologyAccess)
        {
            _Logger.LogFunctionEntry();
            if (index != null)
            {
                ReadOnlyCollection<Termbase> connectedTermbases = terminologyAccess.ConnectedTermbases;
                foreach (Termbase termbase in connectedTermbases)
                {
                    foreach (DefinitionIndex indexItem in termbase.IndicesReadable)
                    {
                        if (indexItem.Label == index)
                        {
                            if (_Logger.IsDebugEnabled)
                                _Logger.Debug(System.Reflection.MethodBase.GetCurrentMethod().Name + " " + "DefinitionIndex found : " + indexItem.Label);
                            return indexItem;
                        }
                    }
                }
            }
            _Logger.LogFunctionExit();
            return null;
        }

        internal void SetIndex(IndexType indexType, DefinitionIndex index)
        {
            // Creates the element with an empty IndexLabel on first use so the next line finds it;
            // index must be non-null because its Label is read unconditionally.
            if (_XmlDocument.Descendants(indexType.ToString(CultureInfo.InvariantCulture)).Count() == 0)
            {
                XElement indexElement = new XElement(indexType.ToString(CultureInfo.InvariantCulture));
                XAttribute indexLabelAttribute = new XAttribute(_IndexLabel, string.Empty);
                indexElement.Add(indexLabelAttribute);
                _SettingsRoot.Add(indexElement);
            }

            // Writes to the first matching element anywhere in the document and saves the file
            // immediately.
            _XmlDocument.Descendants(indexType.ToString(CultureInfo.InvariantCulture)).ElementAt(0).Attribute(_IndexLabel).SetValue(index.Label);
            SaveSettings();
        }

        internal KeyValuePair<DefinitionIndex, DefinitionIndex> SetDefaultIndices(TerminologyAccess terminologyAccess)
        {
            ReadOnlyCollection<Termbase> termbaseCollection = terminologyAccess.ConnectedTermbases;

            // Defaults are only filled in when the first connected termbase has at least one
            // readable index; otherwise nothing is written.
            if (termbaseCollection.Count > 0 && termbaseCollection[0].IndicesReadable.Count > 0)
            {
                // Only choices that no longer resolve are replaced, so a saved label that still
                // matches a connected index survives. Source and target both fall back to the same
                // first index: a first termbase with indices [English, German] and nothing saved
                // gives English/English.
                if (GetIndex(IndexType.SourceIndex, terminologyAccess) == null)
                    SetIndex(IndexType.SourceIndex, termbaseCollection[0].IndicesReadable[0]);

                if (GetIndex(IndexType.TargetIndex, terminologyAccess) == null)
                    SetIndex(IndexType.TargetIndex, termbaseCollection[0].IndicesReadable[0]);
            }
            // Re-reads both through GetIndex, so either value of the pair is null when no
            // connected index matches.
            return new KeyValuePair<DefinitionIndex, DefinitionIndex>(GetIndex(IndexType.SourceIndex, terminologyAccess), GetIndex(IndexType.TargetIndex, terminologyAccess));
        }

        // Termbases          
        internal Dictionary<string,bool> ReadLocalTermbaseSettings()
        {
            Dictionary<string, bool> result = new Dictionary<string, bool>();
            // Reads every Termbase under any LocalRepository element, in the shape
            // WriteLocalTermbaseSettings writes.
            IEnumerable<XElement> termbaseCollection = from tb in _XmlDocument.Descendants(_LocalRepository).Descendants(_Termbase) select tb;
            foreach (XElement termbaseElement in termbaseCollection)
            {
                // Keys are physical names, and a duplicate name throws ArgumentException from
                // Dictionary.Add. Convert.ToBoolean accepts the True/False text that writing a
                // bool produces.
                result.Add(termbaseElement.Attribute(_PhysicalName).Value, Convert.ToBoolean(termbaseElement.Attribute(_Connected).Value));
            }
            return result;
        }

        internal void WriteLocalTermbaseSettings(TerminologyAccess terminologyAccess)
        {
            _Logger.LogFunctionEntry();
            // Takes all generic termbases of the local repository, connected or not, and records
            // each one's connection state.
            ReadOnlyCollection<Termbase> termbaseCollection = terminologyAccess.LocalRepository.GenericTermbases;
            Dictionary<string, bool> termbaseDictionary = new Dictionary<string, bool>();
            foreach (Termbase termBase in termbaseCollection)
            {
                // The dictionary is built before the XML is touched, so a duplicate physical name
                // throws here and leaves the stored list unchanged.
                termbaseDictionary.Add(termBase.PhysicalName, termBase.IsConnected);
            }
            // Replaces the whole LocalRepository section: every existing one is removed, then a
            // single fresh element is appended to the root, and that is the element ElementAt(0)
            // finds below.
            _XmlDocument.Descendants(_LocalRepository).Remove();
            XElement localRepository = new XElement(_LocalRepository);
            _SettingsRoot.Add(localRepository);
            foreach (KeyValuePair<string, bool> termbase in termbaseDictionary)
            {
                XElement termbaseElement = new XElement(_Termbase);
                XAttribute termbaseAttributeName = new XAttribute(_PhysicalName, termbase.Key);
                XAttribute termbaseAttributeConnected = new XAttribute(_Connected, termbase.Value);
                termbaseElement.Add(termbaseAttributeName);
                termbaseElement.Add(termbaseAttributeConnected);
                _XmlDocument.Descendants(_LocalRepository).ElementAt(0).Add(termbaseElement);
            }
            // One save after all termbases have been added.
            SaveSettings();
            _Logger.LogFunctionExit();
        }

        internal Dictionary<string, List<string>> ReadServerTermbaseSettings()
        {
            _Logger.LogFunctionEntry();
            Dictionary<string, List<string>> result = new Dictionary<string, List<string>>(); 
            // Reads the shape WriteServerTermbaseSettings produces: ServerRepositories, then
            // Server elements whose Server attribute holds the URI, then Termbase elements with a
            // PhysicalName.
            IEnumerable<XElement> serverRepositories = from serverElement in _XmlDocument.Descendants(_ServerRepositories).Elements(_Server) select serverElement;
            foreach (XElement server in serverRepositories)
            {
                // Collects Termbase names from every Server element whose Server attribute equals
                // the current one's.
                IEnumerable<XElement> termbases = (from termbasesList in serverRepositories where termbasesList.Attribute(_Server).Value.Equals(server.Attribute(_Server).Value) select termbasesList).Descendants(_Termbase);
                List<String> physicalNames = new List<string>();
                foreach (XElement x in termbases)
                {
                    physicalNames.Add(x.Attribute(_PhysicalName).Value);
                }
                result.Add(server.Attribute(_Server).Value, physicalNames);
            }
            _Logger.LogFunctionExit();
            return result;
        }

        internal void WriteServerTermbaseSettings(TerminologyAccess terminologyAccess)
        {
            _Logger.LogFunctionEntry();
            Dictionary<string, List<string>> serverTermbases = new Dictionary<string, List<string>>();
            // Unlike the local list, only connected termbases are stored, keyed by each
            // repository's absolute URI; two repositories with the same URI throw on Add before
            // the XML is changed.
            foreach (ServerRepository serverRepository in terminologyAccess.ServerRepositories)
            {
                List<string> serverTermbaseList = new List<string>();
                foreach(Termbase tb in serverRepository.ConnectedTermbases)
                {
                    serverTermbaseList.Add(tb.PhysicalName);
                }
                serverTermbases.Add(serverRepository.Location.AbsoluteUri, serverTermbaseList);
            }
            // Drops the old ServerRepositories section and rebuilds it, so servers no longer
            // present in terminologyAccess disappear from the file.
            _XmlDocument.Descendants(_ServerRepositories).Remove();
            XElement serverRepositories = new XElement(_ServerRepositories);
            _SettingsRoot.Add(serverRepositories);
            foreach (KeyValuePair<string, List<string>> serverTermbase in serverTermbases)
            {
                XElement server = new XElement(_Server);
                XAttribute serverAttribute = new XAttribute(_Server, serverTermbase.Key);
                server.Add(serverAttribute);
                foreach (string tb in serverTermbase.Value)
                {
                    XElement termbase = new XElement(_Termbase);
                    XAttribute termbaseAttribute = new XAttribute(_PhysicalName, tb);
                    termbase.Add(termbaseAttribute);
                    server.Add(termbase);
                }
                serverRepositories.Add(server);
            }
            SaveSettings();
            _Logger.LogFunctionExit();
        } 
        #endregion

        
        #region Public WidgetSettings methods
        // General Settings
        public int GetSearchResultsLength()
        {
            // Stored as text, and the default 25 is written to the file on first read. A
            // hand-edited non-numeric value makes Convert.ToInt32 throw FormatException.
            return Convert.ToInt32(GetValue(_SearchResults, _Length, "25"));
        }
        public void SetSearchResultsLength(int value)
        {
            SetValue(_SearchResults, _Length , value.ToString());
        }

        public bool IsAutoSearchEnabled()
        {
            // bool.ToString writes True or False, which Convert.ToBoolean reads back regardless of
            // case.
            return Convert.ToBoolean(GetValue(_AutoSearch, _Enabled, "false"));
        }

        public void SetAutoSearchEnabled(bool value)
        {
            SetValue(_AutoSearch, _Enabled, value.ToString());
        }

        public Orientation GetOrientation()
        {
            // The default comes from the Windows Forms Orientation enum but is parsed as the WPF
            // one; both name their members Horizontal and Vertical, so the text Vertical maps
            // across.
            return (Orientation)Enum.Parse(Orientation.Horizontal.GetType(), GetValue(_IndexOrientation, _Direction, System.Windows.Forms.Orientation.Vertical.ToString()));
        }
        public void SetOrientation(Orientation value)
        {
            SetValue(_IndexOrientation, _Direction, value.ToString());
        }

        public double GetFontSize()
        {
            // Invariant culture on both read and write keeps the decimal point stable: 1.5 is
            // stored as "1.5" even under a locale that writes "1,5".
            return Convert.ToDouble(GetValue(_FontSize, _Value, "1"), CultureInfo.InvariantCulture);
        }

        public void SetFontSize(double value)
        {
            SetValue(_FontSize, _Value, value.ToString(CultureInfo.InvariantCulture));
        }
        
        internal System.Windows.Forms.Keys GetGlobalHotKey()
        {
            System.Windows.Forms.KeysConverter keysConverter = new System.Windows.Forms.KeysConverter();
            // Stored as the integer value of the Keys flags (see SetGlobalHotKey) and turned back
            // into Keys through KeysConverter.
            return (System.Windows.Forms.Keys)keysConverter.ConvertFrom(GetValue(_GlobalHotKey, _KeyCode, "393335"));
        }

        internal void SetGlobalHotKey(Keys value)
        {
            // Cast to int so the modifier flags and key code are saved as one number.
            SetValue(_GlobalHotKey, _KeyCode, ((int)value).ToString());
        }

        public double GetResultListWidth()
        {
            // Width in pixels, default 220, stored with invariant culture like the other doubles.
            return Convert.ToDouble(GetValue(_ResultListWidth, _Pixel, "220"), CultureInfo.InvariantCulture);
        }

        public void SetResultListWidth(double value)
        {
            SetValue(_ResultListWidth, _Pixel, value.ToString(CultureInfo.InvariantCulture));
        }

        public List<WebSearchProvider> GetWebSearchProviders()
        {
            return _SearchProviders.GetWebSearchProviders();
        }

        public string GetMainSearchProvider()
        {
            return GetValue(_MainSearchProvider, _Name, WebSearchProvider.GARLETORProviderName);
        }

        public void SetMainSearchProvider(string value)
        {
            SetValue(_MainSearchProvider, _Name, value.ToString());
        }

        public string GetResultsSearchProvider()
        {
            // The main and results providers are stored separately as plain names, each with its
            // own default.
            return GetValue(_ResultsSearchProvider, _Name, "google");
        }

        public void SetResultsSearchProvider(string value)
        {
            SetValue(_ResultsSearchProvider, _Name, value);
        }
        #endregion


        #region Public Window Geometry
        internal void GetWindowGeometry(string windowName, Window window, Window parent)
        {
            // The window name becomes part of an XML element name, so it may only contain
            // characters allowed in XML names; XElement rejects other characters with an
            // XmlException.
            string prefixedName = _Window_Prefix + windowName;
            // Geometry is restored only when the element exists; any missing x, y, w or h
            // attribute reads as 0 and is written back as 0 by GetValue.
            if (_XmlDocument.Descendants(prefixedName).Count() != 0)
            {
                double x = Convert.ToDouble(GetValue(prefixedName, "x", "0"), CultureInfo.InvariantCulture);
                double y = Convert.ToDouble(GetValue(prefixedName, "y", "0"), CultureInfo.InvariantCulture);
                double w = Convert.ToDouble(GetValue(prefixedName, "w", "0"), CultureInfo.InvariantCulture);
                double h = Convert.ToDouble(GetValue(prefixedName, "h", "0"), CultureInfo.InvariantCulture);

                if (parent != null)
                {
                    // With a parent, the saved x and y are discarded and the window is centred on
                    // the parent using the saved size.
                    AlignWindowToParent(parent, ref x, ref y, w, h);
                }

                // Hands the position and size to SharedUi.EnsureWindowVisibility; without saved
                // geometry only the window is passed.
                SharedUi.EnsureWindowVisibility(window, x, y, w, h);
            }
            else
            {
                SharedUi.EnsureWindowVisibility(window);
            }
        }

        internal void SetWindowGeometry(string windowName, Window window)
        {
            string prefixedName = _Window_Prefix + windowName;
            // Runs before Left, Top, Width and Height are read, so any change it makes to the
            // window is what gets stored.
            SharedUi.EnsureWindowVisibility(window);

            // Each SetValue saves the file, so storing one window writes it four times. Width and
            // Height are recorded, not ActualWidth and ActualHeight.
            SetValue(prefixedName, "x", window.Left.ToString(CultureInfo.InvariantCulture));
            SetValue(prefixedName, "y", window.Top.ToString(CultureInfo.InvariantCulture));
            SetValue(prefixedName, "w", window.Width.ToString(CultureInfo.InvariantCulture));
            SetValue(prefixedName, "h", window.Height.ToString(CultureInfo.InvariantCulture));
        }

        private void AlignWindowToParent(Window parent, ref double x, ref double y, double w, double h)
        {
            // Centres on the parent's rendered size: for a parent with Left 100 and ActualWidth
            // 400 and a saved w of 200, the centre is 300 and x becomes 200; y is computed the
            // same way from Top and ActualHeight.
            double parentX = parent.Left + (parent.ActualWidth / 2);
            double parentY = parent.Top + (parent.ActualHeight / 2);
            x = parentX - (w / 2d);
            y = parentY - (h / 2d);
        }
        #endregion

        #region GetValue And SetValue Helper Methods
        private string GetValue(string elementName, string attributeName, string defaultValue)
        {
            lock (_Lock)
            {
                // The identifier is used only for debug logging.
                string identifier = elementName + "," + attributeName;
                _Logger.Debug("Getting value for " + identifier);
                // Looks only at direct children of the root. A missing element or attribute is
                // created with the default and the file saved, so a first read persists the
                // default and the next line finds a value.
                if (_SettingsRoot.Element(elementName) == null || _SettingsRoot.Element(elementName).Attribute(attributeName) == null)
                {
                    SetValue(elementName, attributeName, defaultValue);
                }
                string result = _SettingsRoot.Element(elementName).Attribute(attributeName).Value;
                _Logger.Debug("Got value for " + identifier + ":" + result);
                return result;
            }
        }

        /// <summary>
        /// Every call saves the whole document; nothing is batched, so callers that set several
        /// values write the file several times.
        /// </summary>
        private void SetValue(string elementName, string attributeName, string value)
        {
            lock (_Lock)
            {
                string identifier = elementName + "," + attributeName + "," + value;
                _Logger.Debug("Setting value for " + identifier);
                XElement settingElement = _SettingsRoot.Element(elementName);
                // Creates the element as a direct child of the root when absent, which is where
                // GetValue looks.
                if (settingElement == null)
                {
                    settingElement = new XElement(elementName);
                    _SettingsRoot.Add(settingElement);
                }

                // Replaces an existing attribute's value rather than adding a second attribute of
                // the same name, which XElement would reject.
                if (settingElement.Attribute(attributeName) == null)
                {
                    settingElement.Add(new XAttribute(attributeName, value));
                }
                else
                {
                    settingElement.Attribute(attributeName).Value = value;
                }

                SaveSettings();
                _Logger.Debug("Set value for " + identifier);
            }
        }
        #endregion

        /// <summary>
        /// Stores the integer exactly as passed in; its meaning is defined by the callers.
        /// </summary>
        internal void SetMouseButtonActivation(int mouseButton)
        {
            SetValue(_MouseButtonActivation, _Value, mouseButton.ToString());
        }

        internal void SetMouseKeyActivation(int modifierKey)
        {
            SetValue(_MouseKeyActivation, _Value, modifierKey.ToString());
        }

        /// <summary>
        /// Both activation getters default to 1 and throw FormatException if the stored text is not
        /// an integer.
        /// </summary>
        internal int GetMouseButtonActivation()
        {
            return Int32.Parse(GetValue(_MouseButtonActivation, _Value, "1"));
        }

        internal int GetMouseKeyActivation()
        {
            return Int32.Parse(GetValue(_MouseKeyActivation, _Value, "1"));
        }

        /// <summary>
        /// Zoom defaults to 1 and uses invariant culture, like the font size.
        /// </summary>
        internal double GetZoom()
        {
            return Convert.ToDouble(GetValue(_Zoom, _Value, "1"), CultureInfo.InvariantCulture);
        }

        internal void SetZoom(double value)
        {
            SetValue(_Zoom, _Value, value.ToString(CultureInfo.InvariantCulture));
        }
    }
}
