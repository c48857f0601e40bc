/*
 * Adapts an Entry for data binding: Id, Fields and Termbase come from the wrapped entry, and one
 * WPFIndex is built per entry index. Each index is flagged by whether its neutral language equals
 * that of the source or target definition index.
 */
using log4net;
using Garletor.MultiTerm.Client.Api;
using Garletor.MultiTerm.Core.Logging;
using Garletor.MultiTerm.Core.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Garletor.MultiTerm.Widget.Application
{
    class WPFEntry
    {
        private static readonly ILog _Logger = GenericLogger.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        private Entry _Entry;
        private List<WPFIndex> _WPFIndexes = new List<WPFIndex>();

        public int Id
        {
            get { return _Entry.Id; }
            // Assignments are ignored, so Id always reflects the wrapped entry.
            set { }
        }

        public List<WPFIndex> Indexes
        {
            get { return _WPFIndexes; }
        }

        public List<EntryField> Fields
        {
            get { return _Entry.Fields; }
        }

        public Termbase Termbase { get; private set; }

        public WPFEntry(Termbase termbase, Entry entry, DefinitionIndex source, DefinitionIndex target)
        {
            _Entry = entry;
            Termbase = termbase;

            foreach (EntryIndex index in entry.Indexes)
            {
                var language = GetNeutralIsoLanguage(index);
                _WPFIndexes.Add(new WPFIndex(this, index, language == source.NeutralLanguage, language == target.NeutralLanguage));
            }
        }

        ~WPFEntry()
        {
            _Entry = null;
            _WPFIndexes = null;
        }

        /// <summary>
        /// When a neutral culture is found, the result is its two-letter code in upper case.
        /// Otherwise a hyphenated locale is cut at its first hyphen without changing case, so
        /// "abc-XY" gives "abc".
        /// </summary>
        private static string GetNeutralIsoLanguage(EntryIndex index)
        {
            GenericLogger.LogFunctionEntry(_Logger);
            var culture = CultureUtilities.GetCultureInfoFromIsoCode(index.Locale);
            var neutralCulture = CultureUtilities.GetNeutralCultureInfoFromCulture(culture);
            var language = index.Locale;

            if (neutralCulture != null)
            {
                language = neutralCulture.TwoLetterISOLanguageName.ToUpper();
            }
            else
            {
                if (index.Locale.Contains("-"))
                {
                    language = index.Locale.Substring(0, index.Locale.IndexOf('-'));
                }
            }
            GenericLogger.LogFunctionExit(_Logger);
            return language;
        }
    }
}
