using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LiteBlog.Common.Entities;
using LiteBlog.Components.Contracts;
using LiteBlog.Components.Enums;

namespace LiteBlog.Components
{
    /// <summary>
    /// The blog's posts and drafts, each stored as Posts/{id}.xml under the data path
    /// </summary>
    public class BlogComp : IBlogComp
    {
        /// <summary>
        /// All posts and drafts, newest first; a draft is listed under its draft id
        /// </summary>
        public List<PostInfo> Get()
        {
            string folder = Path.Combine(ConfigComp.Load().DataPath, "Posts");
            if (!Directory.Exists(folder))
                return new List<PostInfo>();

            List<Category> categories = new CategoryComp().Get();
            return Directory.GetFiles(folder, "*.xml").Select(file =>
            {
                string id = Path.GetFileNameWithoutExtension(file);
                PostInfo info = PostComp.Read(id, categories).AsPostInfo();
                info.FileID = id;
                return info;
            }).OrderByDescending(p => p.Time).ToList();
        }

        public PostInfo Get(string id)
        {
            return Get().Find(p => string.Equals(p.FileID, id, StringComparison.OrdinalIgnoreCase));
        }

        public List<PostInfo> GetPublished()
        {
            return Get().FindAll(p => !DraftPost.IsDraft(p.FileID));
        }

        public List<PostInfo> GetDefaultPosts()
        {
            return GetPublished().Take(ConfigComp.Load().PostCount).ToList();
        }

        public List<PostInfo> GetPostsByCategory(string catId)
        {
            return GetPublished().FindAll(p => p.Categories.Exists(c => string.Equals(c.CatID, catId, StringComparison.OrdinalIgnoreCase)));
        }

        /// <summary>
        /// Stores a new draft and gives it its id in FileID
        /// </summary>
        public MethodResult Create(PostInfo model)
        {
            model.FileID = DraftPost.NewDraftID();
            var draft = new DraftPost { DraftID = model.FileID, Title = model.Title, Time = model.Time, Categories = model.Categories, Author = model.Author };
            XmlStore.Save("Posts/" + draft.DraftID, draft);
            return MethodResult.CreateSucceeded;
        }

        /// <summary>
        /// Changes the title and categories of a post or draft
        /// </summary>
        public MethodResult Update(string id, PostInfo model)
        {
            DraftPost post = PostComp.Read(id);
            if (post == null)
                return MethodResult.NotFound;
            post.Title = model.Title;
            post.Categories = model.Categories;
            XmlStore.Save("Posts/" + id, post);
            return MethodResult.UpdateSucceeded;
        }

        public MethodResult Delete(string id)
        {
            return XmlStore.Delete("Posts/" + id) ? MethodResult.DeleteSucceeded : MethodResult.NotFound;
        }

        /// <summary>
        /// Stores the post under its id, made from the title for a new post, and drops its draft.
        /// The categories a post shows in are read from the post, so it leaves its old ones.
        /// </summary>
        public MethodResult Publish(DraftPost post)
        {
            if (string.IsNullOrEmpty(post.FileID))
            {
                string slug = XmlStore.Slug(post.Title);
                post.FileID = slug;
                for (int i = 2; File.Exists(XmlStore.PathOf("Posts/" + post.FileID)); i++)
                    post.FileID = slug + "-" + i;
            }
            if (!string.IsNullOrEmpty(post.DraftID))
                XmlStore.Delete("Posts/" + post.DraftID);
            post.DraftID = null;
            XmlStore.Save("Posts/" + post.FileID, post);
            return MethodResult.PublishSucceeded;
        }

        /// <summary>
        /// Turns a published post into a draft; it keeps its id for the next publish
        /// </summary>
        public MethodResult Unpublish(string id, out string draftId)
        {
            DraftPost post = PostComp.Read(id);
            draftId = null;
            if (post == null)
                return MethodResult.NotFound;
            draftId = post.DraftID = DraftPost.NewDraftID();
            post.Type = DraftType.Draft;
            XmlStore.Save("Posts/" + draftId, post);
            XmlStore.Delete("Posts/" + id);
            return MethodResult.UnpublishSucceeded;
        }
    }

    public class PostComp : IPostComp
    {
        /// <summary>
        /// Reads a stored post or draft, with its categories' current names, or null. A caller
        /// that reads many posts hands in the categories, read once.
        /// </summary>
        internal static DraftPost Read(string id, List<Category> categories = null)
        {
            DraftPost post = XmlStore.Load<DraftPost>("Posts/" + id);
            if (post != null)
            {
                categories = categories ?? new CategoryComp().Get();
                post.Categories = (post.Categories ?? new List<Category>())
                    .Select(c => categories.Find(x => x.CatID == c.CatID)).Where(c => c != null).ToList();
                post.FormattedTime = post.Time.ToString("dd-MMM-yyyy");
            }
            return post;
        }

        /// <summary>
        /// A post or draft with the approved comments of the post, oldest first
        /// </summary>
        public Post Load(string id)
        {
            DraftPost post = Read(id);
            post.Comments = new CommentComp().GetApproved().Where(c => c.FileID == post.FileID).OrderBy(c => c.Time).ToList();
            return post;
        }

        /// <summary>
        /// A published post as a new draft of it, which publishes under the same id
        /// </summary>
        public DraftPost EditPublished(string id)
        {
            DraftPost post = Read(id);
            post.Type = DraftType.New;
            post.DraftID = null;
            post.OldCategories = post.Categories;
            return post;
        }

        public MethodResult Save(DraftPost post)
        {
            XmlStore.Save("Posts/" + post.DraftID, post);
            return MethodResult.SaveSucceeded;
        }

        public List<Document> GetAttachments(string id)
        {
            DraftPost post = Read(id);
            return post == null || post.Documents == null ? new List<Document>() : post.Documents;
        }

        /// <summary>
        /// Removes the document from the stored post, if the post is stored yet
        /// </summary>
        public bool DeleteAttachment(string fileId, string id)
        {
            DraftPost post = Read(fileId);
            if (post != null && post.Documents != null && post.Documents.RemoveAll(d => d.Id == id) > 0)
                XmlStore.Save("Posts/" + fileId, post);
            return true;
        }
    }
}
