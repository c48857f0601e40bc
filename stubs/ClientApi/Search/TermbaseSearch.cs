// Stand-in for the MultiTerm host's termbase engine API: searching the terms of an index.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Garletor.MultiTerm.Client.Api.Search
{
    public enum SearchMode
    {
        Translations
    }

    public enum SearchOrder
    {
        Ascending
    }

    public enum IndexMatchingType
    {
        MatchForLabel
    }

    /// <summary>
    /// A search of the shared source index of the added termbases.
    /// </summary>
    public class TermbaseSearch
    {
        private readonly List<Termbase> _Termbases = new List<Termbase>();

        public string SearchExpression { get; set; }

        public int MaximumHits { get; set; }

        public SearchMode SearchMode { get; set; }

        public SearchOrder SearchOrder { get; set; }

        public DefinitionIndex SharedSourceIndex { get; set; }

        public IndexMatchingType IndexMatchingType { get; set; }

        public void AddTermbase(Termbase termbase)
        {
            _Termbases.Add(termbase);
        }

        /// <summary>
        /// The terms starting with the expression in each termbase's index of the source index's label,
        /// ascending, at most MaximumHits.
        /// </summary>
        public ReadOnlyCollection<SearchResult> Execute()
        {
            return _Termbases.SelectMany(t => t.Find(SharedSourceIndex, SearchExpression ?? ""))
                .OrderBy(r => r.Text, StringComparer.CurrentCultureIgnoreCase).ThenBy(r => r.EntryId)
                .Take(MaximumHits).ToList().AsReadOnly();
        }
    }

    /// <summary>
    /// A term found, with its entry and termbase.
    /// </summary>
    public class SearchResult
    {
        internal SearchResult(string text, int entryId, Termbase termbase)
        {
            Text = text;
            EntryId = entryId;
            Termbase = termbase;
        }

        public string Text { get; }

        public int EntryId { get; }

        public Termbase Termbase { get; }
    }
}
