/*
 * Wraps an entry index and its terms in objects that expose the underlying EntryIndex and
 * EntryTerm data as read-through properties, plus a flag image for the index's locale. A WPFIndex
 * is built with its parent entry and source/target flags. Its constructor creates one WPFTerm per
 * index term and passes those flags down, so each term knows its parent and role. The Flag
 * property loads an embedded bitmap named after the locale, falls back to a generic flag resource,
 * and converts it to a BitmapSource.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Resources;
using System.Windows.Media.Imaging;
using log4net;
using Garletor.MultiTerm.Client.Api;
using Garletor.MultiTerm.Client.UI.WPF.Controls;
using Garletor.MultiTerm.Core.Logging;
using Image = System.Drawing.Image;


namespace Garletor.MultiTerm.Widget.Application
{
    class WPFIndex
    {
        #region Variables and Properties

        private static readonly ILog _Logger = GenericLogger.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        public String Name { get { return _Index.Name; } set {} }

        public String Locale { get { return _Index.Locale; } }
        public Boolean IsBidirectional { get { return _Index.IsBidirectional; } set { } }
        public List<EntryField> Fields { get { return _Index.Fields; } }
        public List<WPFTerm> Terms { get { return _WPFTerms; } }

        public WPFEntry Parent { get; private set; }

        public Boolean IsSource { get; private set; }
        public Boolean IsTarget { get; private set; }

        private EntryIndex _Index;

        /// <summary>
        /// Filled once in the constructor, so terms added to the EntryIndex later do not appear
        /// here.
        /// </summary>
        private List<WPFTerm> _WPFTerms = new List<WPFTerm>();

        #endregion

        #region Constructors / Destructors

        public WPFIndex(WPFEntry entry, EntryIndex index, Boolean isSource, Boolean isTarget)
        {
            this.Parent = entry;
            this._Index = index;

            this.IsSource = isSource;
            this.IsTarget = isTarget;

            // Each term inherits this index's source and target flags rather than computing its
            // own.
            foreach (var t in index.Terms)
                _WPFTerms.Add(new WPFTerm(this, t, this.IsSource, this.IsTarget));
        }

        #endregion

        #region Props and Methods

        public BitmapSource Flag
        {
            get
            {
                // Not cached: every read reloads the resource and builds a new BitmapSource.
                return GetFlagFromResources();
            }
        }

        private BitmapSource GetFlagFromResources()
        {
            GenericLogger.LogFunctionEntry(_Logger);
            // For example, locale "en-us" gives
            // "Garletor.MultiTerm.Widget.Application.Flags.FlagEN_US.bmp" after the hyphen
            // replacement below.
            var flagName = GetType().Namespace + ".Flags.Flag" + Locale.ToUpper() + ".bmp";
            flagName = flagName.Replace('-', '_');
            _Logger.Debug("Loading flag " + flagName);

            var flagStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(flagName);
            if (flagStream == null)
            {
                _Logger.Error("Flag not found: " + flagName);

                // Falls back to the generic UNO flag when no resource matches the locale.
                flagName = GetType().Namespace + ".Flags.FlagUNO.bmp";
                flagStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(flagName);
            }
            var flagImg = (System.Drawing.Bitmap)Image.FromStream(flagStream);

            var result = SharedUi.SourceFromBitmap(flagImg);
            // The bitmap and stream are disposed only after SourceFromBitmap has read the bitmap.
            flagImg.Dispose();
            flagStream.Dispose();
            GenericLogger.LogFunctionExit(_Logger);
            return result; 
        }

        #endregion
    }
    
    /// <summary>
    /// Thin wrapper over one EntryTerm that links back to its owning WPFIndex.
    /// </summary>
    class WPFTerm {
        #region Variables and Properties

        public String Value { get { return _Term.Value; } set {} }
        public List<EntryField> Fields { get { return _Term.Fields; } }

        public WPFIndex Parent { get; private set; }

        public Boolean IsSource { get; private set; }
        public Boolean IsTarget { get; private set; }

        private EntryTerm _Term;
        #endregion

        #region Constructors / Destructors

        public WPFTerm(WPFIndex index, EntryTerm term, Boolean isSource, Boolean isTarget) {
            this.Parent = index;
            this._Term = term;

            this.IsSource = isSource;
            this.IsTarget = isTarget;
        }

        #endregion
    }
}
