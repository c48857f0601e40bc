// Stand-in for the MultiTerm host's termbase engine API: an entry as read from a termbase.
using System.Collections.Generic;

namespace Garletor.MultiTerm.Client.Api
{
    public enum MultiMediaType
    {
        Unknown,
        Image,
        Sound,
        Video,
        Movie
    }

    /// <summary>
    /// A concept: its fields and one index section a language.
    /// </summary>
    public class Entry
    {
        internal Entry(int id, List<EntryField> fields)
        {
            Id = id;
            Fields = fields;
        }

        public int Id { get; }

        public List<EntryField> Fields { get; }

        public List<EntryIndex> Indexes { get; } = new List<EntryIndex>();
    }

    /// <summary>
    /// The part of an entry in one index: its fields and terms.
    /// </summary>
    public class EntryIndex
    {
        internal EntryIndex(string name, string locale, List<EntryField> fields, List<EntryTerm> terms)
        {
            Name = name;
            Locale = locale;
            Fields = fields;
            Terms = terms;
        }

        public string Name { get; }

        public string Locale { get; }

        public bool IsBidirectional => false;

        public List<EntryField> Fields { get; }

        public List<EntryTerm> Terms { get; }
    }

    public class EntryTerm
    {
        internal EntryTerm(string value, List<EntryField> fields)
        {
            Value = value;
            Fields = fields;
        }

        public string Value { get; }

        public List<EntryField> Fields { get; }
    }

    /// <summary>
    /// A descriptive field; its value may hold xref markup.
    /// </summary>
    public class EntryField
    {
        internal EntryField(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; }

        public string Value { get; }

        public int MultiMediaId => -1;
    }
}
