/*
 * Holds the parameters of a paged, filtered browse query: a filter string, an offset and a fetch
 * count, and a BrowseSorting that names one column and its Sorting direction. Every value is
 * stored as given, with no range or null check.
 */
namespace BELLERO.Client.Common
{
    public class BrowseRequest
    {
        public string filter;
        public int offset;
        public int fetch;
        public BrowseSorting sorting;

        public BrowseRequest(string filter, int offset, int fetch, BrowseSorting sorting)
        {
            this.filter = filter;
            this.offset = offset;
            this.fetch = fetch;
            this.sorting = sorting;
        }
    }

    public class BrowseSorting
    {
        public string column;
        public Sorting sorting;

        public BrowseSorting(string column, Sorting sorting)
        {
            this.column = column;
            this.sorting = sorting;
        }
    }
}
