/*
 * Plain data classes for categories, comments, static pages, site settings and visit statistics;
 * the components fill, sort and store them as XML.
 */
using System;
using System.Collections.Generic;

namespace LiteBlog.Common.Entities
{
    /// <summary>
    /// CatID is the key that lookups match regardless of case; CategoryComp makes it from the name
    /// when empty, and Order sets the listing order.
    /// </summary>
    public class Category
    {
        public string CatID { get; set; }

        public string Name { get; set; }

        public int Order { get; set; }
    }

    /// <summary>
    /// CommentComp.Create replaces ID with a new GUID and sets IsApproved from IsAuthor.
    /// </summary>
    public class Comment
    {
        public string ID { get; set; }

        /// <summary>
        /// Id of the post the comment belongs to
        /// </summary>
        public string FileID { get; set; }

        public string Name { get; set; }

        public string Text { get; set; }

        public DateTime Time { get; set; }

        /// <summary>
        /// Filled from Time each time CommentComp reads the comments.
        /// </summary>
        public string FormattedTime { get; set; }

        public string Ip { get; set; }

        public bool IsAuthor { get; set; }

        public bool IsApproved { get; set; }
    }

    public class Page
    {
        public string PageID { get; set; }

        public string Title { get; set; }

        public string Contents { get; set; }

        public bool IsPublished { get; set; }
    }

    public class Settings
    {
        public string Name { get; set; }

        public string ImageUrl { get; set; }

        public bool UseImage { get; set; }

        public string Timezone { get; set; }

        public string LogFile { get; set; }

        public string LogLevel { get; set; }

        public string Skin { get; set; }
    }

    public class Stat
    {
        /// <summary>
        /// A new Stat starts with an empty list, so StatComp can find and add visits without a null
        /// check.
        /// </summary>
        public Stat()
        {
            PageVisits = new List<PageVisit>();
        }

        public int Hits { get; set; }

        public int Feeds { get; set; }

        /// <summary>
        /// Visits per post, most visited first
        /// </summary>
        public List<PageVisit> PageVisits { get; set; }
    }

    /// <summary>
    /// Title is copied from the post on its first visit and not refreshed afterwards.
    /// </summary>
    public class PageVisit
    {
        public string FileID { get; set; }

        public string Title { get; set; }

        public int Count { get; set; }
    }

    public enum Skin
    {
        Red,
        Green,
        Blue,
        Grey
    }
}
