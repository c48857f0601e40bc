using Garletor.MultiTerm.Client.Api.Search;

namespace Garletor.MultiTerm.Client.UI.WPF.Search
{
    /// <summary>
    /// A line of the search result list: the term found.
    /// </summary>
    public class SearchResultItem
    {
        public SearchResultItem(SearchResult searchResult)
        {
            SearchResult = searchResult;
        }

        public SearchResult SearchResult { get; }

        public override string ToString()
        {
            return SearchResult.Text;
        }
    }
}
