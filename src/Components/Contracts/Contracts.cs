/*
 * Contracts for the blog's components: a generic create, read, update, delete interface keyed by
 * an id, plus extra queries and actions for posts, comments, pages, settings, statistics and
 * configuration.
 */
using System.Collections.Generic;
using LiteBlog.Common.Entities;
using LiteBlog.Components.Enums;

namespace LiteBlog.Components.Contracts
{
    /// <summary>
    /// Create, read, update and delete of one kind of entity, keyed by K
    /// </summary>
    public interface IComp<T, K>
    {
        List<T> Get();

        /// <summary>
        /// The shown implementations return null when no item matches.
        /// </summary>
        T Get(K id);

        /// <summary>
        /// Outcomes are MethodResult values instead of exceptions, such as NotFound or DuplicateId.
        /// </summary>
        MethodResult Create(T model);

        MethodResult Update(K id, T model);

        MethodResult Delete(K id);
    }

    public interface IBlogComp : IComp<PostInfo, string>
    {
        List<PostInfo> GetPublished();

        List<PostInfo> GetDefaultPosts();

        List<PostInfo> GetPostsByCategory(string catId);

        MethodResult Publish(DraftPost post);

        /// <summary>
        /// draftId is the new draft's id, or null when the post is not found.
        /// </summary>
        MethodResult Unpublish(string id, out string draftId);
    }

    public interface IPostComp
    {
        Post Load(string id);

        DraftPost EditPublished(string id);

        MethodResult Save(DraftPost post);

        List<Document> GetAttachments(string id);

        /// <summary>
        /// fileId names the post, id the document; PostComp returns true whether or not anything
        /// was removed.
        /// </summary>
        bool DeleteAttachment(string fileId, string id);
    }

    public interface ICategoryComp : IComp<Category, string>
    {
    }

    public interface ICommentComp : IComp<Comment, string>
    {
        void Approve(string id);

        void Reject(string id);

        List<Comment> GetApproved();
    }

    public interface IPageComp : IComp<Page, string>
    {
        List<Page> GetPublished();
    }

    public interface ISettingsComp
    {
        Settings Load();
    }

    public interface IStatComp
    {
        Stat Load();

        void IncrementHits();

        void IncrementFeeds();

        void IncrementPosts(string id);
    }

    public interface IConfigComp
    {
        /// <summary>
        /// Only the data path is part of the contract; PostCount is reached through the concrete
        /// class.
        /// </summary>
        string DataPath { get; }
    }
}
