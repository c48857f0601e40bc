// Stand-in for the MultiTerm host's termbase engine API: a termbase read from a MultiTerm XML file.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Garletor.MultiTerm.Client.Api.Search;

namespace Garletor.MultiTerm.Client.Api
{
    /// <summary>
    /// A termbase: its indices (one a language) and its entries (one a conceptGrp).
    /// </summary>
    public class Termbase
    {
        private readonly List<XElement> _Concepts;

        private Termbase(string file)
        {
            PhysicalName = Path.GetFileNameWithoutExtension(file);
            Name = PhysicalName;
            _Concepts = XDocument.Load(file).Root.Elements("conceptGrp").ToList();
            Indices = _Concepts.Descendants("language")
                .GroupBy(l => (string)l.Attribute("type"))
                .Select(g => new DefinitionIndex(g.Key, (string)g.First().Attribute("lang")))
                .ToList().AsReadOnly();
        }

        /// <summary>
        /// The termbases of the folder's *.xml files; none when the folder does not exist.
        /// </summary>
        internal static ReadOnlyCollection<Termbase> ReadFolder(string folder)
        {
            if (folder == null || !Directory.Exists(folder))
                return new List<Termbase>().AsReadOnly();
            return Directory.GetFiles(folder, "*.xml").OrderBy(f => f).Select(f => new Termbase(f)).ToList().AsReadOnly();
        }

        public string Name { get; }

        public string PhysicalName { get; }

        public string Copyright => null;

        public string PdfFile => null;

        public Bitmap Icon => null;

        public bool IsConnected { get; private set; }

        public void Connect()
        {
            IsConnected = true;
        }

        public void Disconnect()
        {
            IsConnected = false;
        }

        public ReadOnlyCollection<DefinitionIndex> Indices { get; }

        public ReadOnlyCollection<DefinitionIndex> IndicesReadable => Indices;

        /// <summary>
        /// The entry with the given id, holding only the asked indices (matched by label, each once), in
        /// their order; null when no entry has this id.
        /// </summary>
        public Entry GetEntry(int id, List<DefinitionIndex> indices)
        {
            var concept = _Concepts.FirstOrDefault(c => (int)c.Element("concept") == id);
            if (concept == null)
                return null;
            var entry = new Entry(id, Fields(concept));
            foreach (var label in indices.Select(i => i.Label).Distinct())
                foreach (var language in concept.Elements("languageGrp").Where(g => (string)g.Element("language").Attribute("type") == label))
                    entry.Indexes.Add(new EntryIndex(label, (string)language.Element("language").Attribute("lang"), Fields(language),
                        language.Elements("termGrp").Select(t => new EntryTerm((string)t.Element("term"), Fields(t))).ToList()));
            return entry;
        }

        /// <summary>
        /// The file format holds no multimedia objects, so no id names one.
        /// </summary>
        public void GetMultiMedia(int id, out MultiMediaType type, out byte[] data)
        {
            throw new ArgumentOutOfRangeException(nameof(id), id, "No multimedia object has this id.");
        }

        /// <summary>
        /// The terms of an index that start with the expression (ignoring case), with their entries.
        /// </summary>
        internal IEnumerable<SearchResult> Find(DefinitionIndex index, string expression)
        {
            return from concept in _Concepts
                   from language in concept.Elements("languageGrp")
                   where (string)language.Element("language").Attribute("type") == index.Label
                   from term in language.Elements("termGrp").Select(t => (string)t.Element("term"))
                   where term.StartsWith(expression, StringComparison.CurrentCultureIgnoreCase)
                   select new SearchResult(term, (int)concept.Element("concept"), this);
        }

        /// <summary>
        /// The descrip fields directly under an element; a field's value keeps its markup (such as xref).
        /// </summary>
        private static List<EntryField> Fields(XElement element)
        {
            return element.Elements("descripGrp").Elements("descrip")
                .Select(d => new EntryField((string)d.Attribute("type"), string.Concat(d.Nodes()))).ToList();
        }

        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>
    /// An index of a termbase: one language.
    /// </summary>
    public class DefinitionIndex : IComparable<DefinitionIndex>
    {
        internal DefinitionIndex(string label, string locale)
        {
            Label = label;
            Locale = locale;
        }

        public string Label { get; }

        public string Locale { get; }

        /// <summary>
        /// The language without region, upper case: "EN" for "EN-US".
        /// </summary>
        public string NeutralLanguage => Locale.Split('-')[0].ToUpperInvariant();

        public bool TargetOnly => false;

        public int CompareTo(DefinitionIndex other)
        {
            return string.Compare(Label, other.Label, StringComparison.CurrentCulture);
        }

        public override string ToString()
        {
            return Label;
        }
    }
}
