using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Xml.Serialization;

namespace LiteBlog.Common.Entities
{
    /// <summary>
    /// What lists of posts show: id, title, time, categories and author.
    /// </summary>
    public class PostInfo
    {
        public string FileID { get; set; }

        [Required(ErrorMessage = "Please enter a title")]
        public string Title { get; set; }

        public DateTime Time { get; set; }

        public string FormattedTime { get; set; }

        public List<Category> Categories { get; set; }

        public string Author { get; set; }
    }

    /// <summary>
    /// A post with its contents, attachments and approved comments.
    /// </summary>
    public class Post : PostInfo
    {
        public string Contents { get; set; }

        public List<Document> Documents { get; set; }

        /// <summary>
        /// Approved comments, filled when the post is loaded; not stored with the post.
        /// </summary>
        [XmlIgnore]
        public List<Comment> Comments { get; set; }
    }

    public enum DraftType
    {
        New,
        Draft
    }

    /// <summary>
    /// A post being written. Every post is stored as a DraftPost; a published one has no DraftID.
    /// </summary>
    public class DraftPost : Post
    {
        private const string Prefix = "draft_";

        public string DraftID { get; set; }

        public DraftType Type { get; set; }

        public List<Category> OldCategories { get; set; }

        /// <summary>
        /// Draft ids start with a prefix that no post id (lower-case letters, digits, dashes) has.
        /// </summary>
        public static bool IsDraft(string id)
        {
            return id != null && id.StartsWith(Prefix);
        }

        public static string NewDraftID()
        {
            return Prefix + Guid.NewGuid().ToString("N");
        }

        public PostInfo AsPostInfo()
        {
            return new PostInfo { FileID = FileID, Title = Title, Time = Time, FormattedTime = FormattedTime, Categories = Categories, Author = Author };
        }
    }

    /// <summary>
    /// An attachment; Id is the file name under ~/Docs.
    /// </summary>
    public class Document
    {
        public string Id { get; set; }
    }
}
