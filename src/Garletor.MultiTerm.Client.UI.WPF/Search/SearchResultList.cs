using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Linq;
using System.Windows.Controls;
using Garletor.MultiTerm.Client.Api;
using Garletor.MultiTerm.Client.Api.Search;
using Garletor.MultiTerm.Client.UI.WPF.Controls;

namespace Garletor.MultiTerm.Client.UI.WPF.Search
{
    /// <summary>
    /// The terms a search found; selecting one reports its result, and the context menu offers
    /// actions on the selected term.
    /// </summary>
    public class SearchResultList : ListBox
    {
        private KeyValuePair<string, ReadOnlyCollection<SearchResult>> _SearchResults;
        private bool _Selecting;

        public delegate void SearchResultChangedHandler(SearchResult searchResult);

        public delegate void ContextMenuSelectedHandler(object tag, SearchResultItem item);

        /// <summary>
        /// Raised when the user selects another result.
        /// </summary>
        public event SearchResultChangedHandler SearchResultChangedEvent;

        /// <summary>
        /// Raised when an item of the context menu is chosen, with the item's tag and the selected result.
        /// </summary>
        public event ContextMenuSelectedHandler ContextMenuSelected;

        public SearchResultList()
        {
            ContextMenu = new ContextMenu();
        }

        /// <summary>
        /// The search text and its results; the first result is selected.
        /// </summary>
        public KeyValuePair<string, ReadOnlyCollection<SearchResult>> SearchResults
        {
            get { return _SearchResults; }
            set
            {
                _SearchResults = value;
                Items.Clear();
                foreach (var result in value.Value ?? new ReadOnlyCollection<SearchResult>(new SearchResult[0]))
                    Items.Add(new SearchResultItem(result));
                if (Items.Count > 0)
                    SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Selects the result of the entry, without reporting it: the entry is shown already.
        /// </summary>
        public void SelectEntry(Entry entry, Termbase termbase)
        {
            _Selecting = true;
            SelectedItem = Items.Cast<SearchResultItem>().FirstOrDefault(i => i.SearchResult.EntryId == entry.Id && i.SearchResult.Termbase == termbase);
            _Selecting = false;
        }

        /// <summary>
        /// Moves the keyboard focus to the selected result.
        /// </summary>
        public void FocusResults()
        {
            Focus();
            if (SelectedIndex >= 0)
                (ItemContainerGenerator.ContainerFromIndex(SelectedIndex) as ListBoxItem)?.Focus();
        }

        /// <summary>
        /// Adds an action to the context menu.
        /// </summary>
        public void AddMenuItem(string text, object tag, Bitmap icon)
        {
            var item = new MenuItem { Header = text, Tag = tag };
            if (icon != null)
                item.Icon = new System.Windows.Controls.Image { Source = SharedUi.SourceFromBitmap(icon), Width = 16, Height = 16 };
            item.Click += (sender, e) =>
            {
                if (SelectedItem != null)
                    ContextMenuSelected?.Invoke(tag, (SearchResultItem)SelectedItem);
            };
            ContextMenu.Items.Add(item);
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            if (!_Selecting && SelectedItem != null)
                SearchResultChangedEvent?.Invoke(((SearchResultItem)SelectedItem).SearchResult);
        }
    }
}
