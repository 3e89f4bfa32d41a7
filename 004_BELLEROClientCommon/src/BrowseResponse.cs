/*
 * Carries the results of a browse query. BrowseResponse pairs a list of ViewObj entries with
 * totalViews, a count kept separate from the list; nothing here checks that the two agree.
 * BrowseResponseMarket does the same for published views and adds a list of AuthorObj authors with
 * its own total.
 */
using System.Collections.Generic;

namespace BELLERO.Client.Common
{
    public class BrowseResponse
    {
        public int totalViews;
        public List<ViewObj> views;

        public BrowseResponse(int totalViews, List<ViewObj> views)
        {
            this.totalViews = totalViews;
            this.views = views;
        }
    }

    public class BrowseResponseMarket
    {
        public int totalViews;
        public List<PublishedViewObj> views;

        public int totalAuthors;
        public List<AuthorObj> authors;

        public BrowseResponseMarket(int totalViews, List<PublishedViewObj> views, int totalAuthors, List<AuthorObj> authors)
        {
            this.totalViews = totalViews;
            this.views = views;
            this.totalAuthors = totalAuthors;
            this.authors = authors;
        }
    }

    public class AuthorObj
    {
        public string id;
        public string first_name;
        public string last_name;
        public string mail;

        /// <summary>
        /// Number of views published by this author, stored as given.
        /// </summary>
        public int publishedViews;

        public AuthorObj(string id, string first_name, string last_name, string mail, int publishedViews)
        {
            this.id = id;
            this.first_name = first_name;
            this.last_name = last_name;
            this.mail = mail;
            this.publishedViews = publishedViews;
        }
    }

}
