/*
 * Turns a termbase field value holding inline xref elements into WPF text. Plain text goes into a
 * TextBlock, and each xref's text becomes a styled Hyperlink tagged with a CrossReferenceItem that
 * records the link kind and its attribute value. The constructor supplies the styles and the click
 * handler used for every block and link. Two static lookups resolve a link: GetReferencedEntry
 * turns a "label:term" link into an entry ID with a one-hit search, then passes it to
 * GetReferencedEntryByNumber, which fetches the entry with the given source and target indices.
 */
using log4net;
using Garletor.MultiTerm.Client.Api;
using Garletor.MultiTerm.Client.Api.Search;
using Garletor.MultiTerm.Client.UI.WPF.Controls;
using Garletor.MultiTerm.Core.Logging;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Xml;
using System.Collections.ObjectModel;

namespace Garletor.MultiTerm.Widget.Application
{
    class CrossReferenceHandler
    {
        /// <summary>
        /// Named after this class, because GetCurrentMethod here runs inside the static
        /// initializer, whose declaring type is this class.
        /// </summary>
        private static readonly ILog _Logger = GenericLogger.GetLogger(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType);

        // Held as object (a Style, a Style and a RoutedEventHandler), so that the class and its static
        // entry lookups also load where WPF is absent, as under Mono.
        private object _TextStyle;
        private object _XrefStyle;
        private object _LinkHandler;

        public
        CrossReferenceHandler(Style textStyle, Style xrefStyle, RoutedEventHandler linkHandler)
        {
            _TextStyle = textStyle;
            _XrefStyle = xrefStyle;
            _LinkHandler = linkHandler;
        }

        public void
        ParseFieldContent(TextBlock textBlock, String fieldValue)
        {
            GenericLogger.LogFunctionEntry(_Logger);

            _Logger.Debug("Parsing field content " + fieldValue);

            // reset to normal text formatting
            textBlock.Style = (Style)_TextStyle;

            // parse the cross-reference
            XmlReader reader = XmlReader.Create(new System.IO.StringReader("<data>" + fieldValue + "</data>"));
            // Field content is a fragment that can hold text and several elements, so it is
            // wrapped in a data root to parse as one document; ill-formed content makes Read throw
            // an XmlException.
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        // Only xref elements become links; other elements are skipped, but their
                        // text still reaches the Text case and shows as plain text.
                        if (reader.Name == "xref")
                        {
                            WrapXref(reader, textBlock);
                        }
                        break;
                    case XmlNodeType.Text:
                        // New inlines go after any the block already holds; for example "see <xref
                        // ...>x</xref> too" adds "see ", then a link "x", then " too".
                        textBlock.Inlines.Add(reader.Value);
                        break;
                    case XmlNodeType.EndElement:
                        break;
                }
            }

            GenericLogger.LogFunctionExit(_Logger);
        }

        /// <summary>
        /// Simple structure for keeping the cross-reference type and its content
        /// </summary>
        public class
        CrossReferenceItem
        {
            /// <summary>
            /// Content keeps the raw attribute value, such as the whole Clink value, not the
            /// trimmed ID shown in the tooltip.
            /// </summary>
            public CrossReferenceType Type;
            public string Content;

            public CrossReferenceItem(CrossReferenceType type,
                                      string content)
            {
                Type = type;
                Content = content;
            }
        }

        public static
        Entry GetReferencedEntry(Termbase termbase, string link, DefinitionIndex source, DefinitionIndex target)
        {
            Entry entry = null;
            // The link has the form "label:term"; parts[0] names the index, parts[1] is the rest,
            // colons included, and a link with no colon throws when parts[1] is read.
            string[] parts = link.Split(new char[] { ':' }, 2);

            // One hit in ascending order is enough, since only the first result's entry ID is
            // used.
            TermbaseSearch search = new TermbaseSearch()
            {
                SearchExpression = parts[1],
                MaximumHits = 1,
                SearchMode = SearchMode.Translations,
                SearchOrder = SearchOrder.Ascending
            };

            // find the index for the pattern
            DefinitionIndex linkIndex = null;
            // Labels are compared exactly and the first match wins; with no match the method
            // returns null without searching.
            foreach (DefinitionIndex index in termbase.Indices)
            {
                if (index.Label == parts[0])
                {
                    linkIndex = index;
                    break;
                }
            }

            if (linkIndex != null)
            {
                search.SharedSourceIndex = linkIndex;
                search.IndexMatchingType = IndexMatchingType.MatchForLabel;
                search.AddTermbase(termbase);
                ReadOnlyCollection<SearchResult> results = search.Execute();

                if (results.Count > 0)
                {
                    int entryId = results[0].EntryId;
                    // Builds a CLINK string so the number lookup can be shared; for example, entry
                    // 42 becomes "CLINK:42".
                    entry = GetReferencedEntryByNumber(termbase, "CLINK:" + entryId.ToString(), source, target);
                }
            }

            return entry;
        }

        public static
        Entry GetReferencedEntryByNumber(Termbase termbase, string clink, DefinitionIndex source, DefinitionIndex target)
        {
            Entry entry = null;
            string[] parts = clink.Split(new char[] { ':' });
            // Splits on every colon and parses the second piece, so "CLINK:42" gives 42; a
            // non-number there makes int.Parse throw.
            int number = int.Parse(parts[1]);

            List<DefinitionIndex> indices = new List<DefinitionIndex>(2);
            indices.Add(source);
            indices.Add(target);
            // Only the source and target indices are requested, in that order.
            entry = termbase.GetEntry(number, indices);

            return entry;
        }

        /// <summary>
        /// Wraps the xref content in a hyperlink
        /// </summary>
        /// <param name="reader"></param>
        /// <param name="textBlock"></param>
        private void
        WrapXref(XmlReader reader, TextBlock textBlock)
        {
            // A self-closing xref has no closing tag and no text, so it is done at once.
            bool finished = reader.IsEmptyElement;
            // the attributes to search for
            string[] attrNames = { "Clink", "Tlink", "Ulink" };
            // Stays None when no known attribute is present; the xref's text is then read past and
            // left out of the block.
            CrossReferenceType xrefType = CrossReferenceType.None;
            string attrValue = null;
            string tooltipText = null;

            // look for the interesting attribute
            foreach (string attr in attrNames)
            {
                // Clink, Tlink and Ulink are tried in that order and the first present one wins;
                // tooltipText is reset on each pass so it matches the attribute found.
                attrValue = GetNamedAttribute(reader, attr);
                tooltipText = attrValue;
                if (attrValue != null)
                {
                    // found the attribute we want
                    xrefType = CrossReferenceType.Web;

                    switch (attr)
                    {
                        case "Clink":
                            // Shows only what follows the first colon, so "CLINK:42" gives "Entry
                            // ID: 42"; with no colon, IndexOf returns -1 and the whole value is
                            // shown.
                            tooltipText = "Entry ID: " + attrValue.Substring(attrValue.IndexOf(':') + 1);
                            xrefType = CrossReferenceType.EntryId;
                            break;

                        case "Tlink":
                            xrefType = CrossReferenceType.IndexAndTerm;
                            break;

                        case "Ulink":
                            xrefType = CrossReferenceType.Web;
                            break;

                        default:
                            break;
                    }
                    break;
                }
            }

            // Reads on from the xref element until its own end tag; each text node inside,
            // including text within nested elements, becomes a separate hyperlink with the same
            // tag and tooltip.
            while (!finished && reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Text:
                        if (xrefType != CrossReferenceType.None)
                        {
                            // make a hyperlink element
                            Hyperlink run = new Hyperlink();
                            run.Style = (Style)_XrefStyle;
                            run.Tag = new CrossReferenceItem(xrefType, attrValue);
                            run.Inlines.Add(new Run(reader.Value));
                            run.ToolTip = SharedUi.GetTooltipContent(tooltipText);
                            run.Click += (RoutedEventHandler)_LinkHandler;
                            textBlock.Inlines.Add(run);
                            // enable tab focus
                            KeyboardNavigation.SetControlTabNavigation(textBlock, KeyboardNavigationMode.Local);
                            KeyboardNavigation.SetTabNavigation(textBlock, KeyboardNavigationMode.Continue);
                        }
                        break;

                    case XmlNodeType.EndElement:
                        if (reader.Name == "xref")
                        {
                            finished = true;
                        }
                        break;
                }
            }
        }

        private string
        GetNamedAttribute(XmlReader reader, string attributeName)
        {
            string value = null;
            bool found = false;
            // Scans the attributes by position and stops at the first exact, case-sensitive name
            // match, returning null when none matches; the reader is left on the last attribute
            // visited.
            for (int attrIndex = 0; attrIndex < reader.AttributeCount && !found; attrIndex++)
            {
                reader.MoveToAttribute(attrIndex);
                if (reader.Name == attributeName)
                {
                    value = reader.Value;
                    found = true;
                    break;
                }
            }
            return value;
        }

        public enum
        CrossReferenceType
        {
            /// <summary>
            /// None marks an xref without a recognised attribute.
            /// </summary>
            IndexAndTerm = 0,
            EntryId = 1,
            Web = 2,
            None = 3
        }
    }
}
