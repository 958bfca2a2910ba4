/*
 * Holds the shared Unity container and the helpers built on it. Configure must run before any
 * Resolve, because until then the container field is null. The feed helper resolves the settings,
 * blog and post components through the container and turns the blog's default post list into
 * syndication items. FeedActionResult then writes such a feed to the response.
 */
using System;
using System.Linq;
using System.ServiceModel.Syndication;
using System.Web;
using System.Web.Mvc;
using System.Xml;
using LiteBlog.Common.Entities;
using LiteBlog.Components;
using LiteBlog.Components.Contracts;
using Unity;

namespace MvcLiteBlog.Helpers
{
    /// <summary>
    /// The Unity container that maps each component contract to its component
    /// </summary>
    internal static class IocHelper
    {
        private static IUnityContainer _container;

        internal static void Configure()
        {
            // RegisterType without a lifetime manager uses Unity's transient lifetime, so each
            // Resolve builds a fresh component. Calling Configure again replaces the whole
            // container.
            _container = new UnityContainer()
                .RegisterType<IBlogComp, BlogComp>()
                .RegisterType<IPostComp, PostComp>()
                .RegisterType<ICategoryComp, CategoryComp>()
                .RegisterType<ICommentComp, CommentComp>()
                .RegisterType<IPageComp, PageComp>()
                .RegisterType<ISettingsComp, SettingsComp>()
                .RegisterType<IStatComp, StatComp>()
                .RegisterType<IConfigComp, ConfigComp>();
        }

        internal static object Resolve(Type type)
        {
            return _container.Resolve(type);
        }

        internal static T Resolve<T>()
        {
            return _container.Resolve<T>();
        }
    }

    internal static class DateTimeHelper
    {
        /// <summary>
        /// The time now in the blog's time zone
        /// </summary>
        internal static DateTime Now
        {
            // The settings are loaded on every read and the UTC time is converted by the zone id
            // stored there. A Timezone that is not a system zone id makes
            // ConvertTimeBySystemTimeZoneId throw.
            get { return TimeZoneInfo.ConvertTimeBySystemTimeZoneId(DateTime.UtcNow, new SettingsComp().Load().Timezone); }
        }
    }

    internal static class FeedHelper
    {
        /// <summary>
        /// The newest posts as a feed named after the blog
        /// </summary>
        internal static SyndicationFeed GetFeed()
        {
            string name = IocHelper.Resolve<ISettingsComp>().Load().Name;
            var postComp = IocHelper.Resolve<IPostComp>();
            // Outside a request there is no HttpContext, so the root falls back to localhost.
            // Inside one, the root is the request's scheme and host joined with the application's
            // root path: an application under /blog gives the host followed by /blog/.
            string root = HttpContext.Current == null ? "http://localhost/"
                : new Uri(HttpContext.Current.Request.Url, VirtualPathUtility.ToAbsolute("~/")).ToString();

            // Each entry from GetDefaultPosts is loaded in full by its FileID to get its contents
            // and categories. ToList does all these loads now, before the feed is built.
            var items = IocHelper.Resolve<IBlogComp>().GetDefaultPosts().Select(info =>
            {
                Post post = postComp.Load(info.FileID);
                // The link is root + Post/ + FileID. It also serves as the item id, and the post
                // time is both the item's last-updated time and its publish date.
                var link = new Uri(root + "Post/" + post.FileID);
                var item = new SyndicationItem(post.Title, SyndicationContent.CreateHtmlContent(post.Contents ?? string.Empty), link, link.ToString(), post.Time);
                item.PublishDate = post.Time;
                item.Authors.Add(new SyndicationPerson { Name = post.Author });
                post.Categories.ForEach(c => item.Categories.Add(new SyndicationCategory(c.Name)));
                return item;
            }).ToList();

            // The blog name is both the title and the description. The feed's last-updated time is
            // now in the blog's zone, not the time of the newest post.
            return new SyndicationFeed(name, name, new Uri(root), root, DateTimeHelper.Now, items);
        }
    }

    /// <summary>
    /// Writes a feed as RSS 2.0 or Atom 1.0
    /// </summary>
    internal class FeedActionResult : ActionResult
    {
        private readonly SyndicationFeed _feed;
        private readonly FeedType _type;

        public FeedActionResult(SyndicationFeed feed, FeedType type)
        {
            _feed = feed;
            _type = type;
        }

        public override void ExecuteResult(ControllerContext context)
        {
            HttpResponseBase response = context.HttpContext.Response;
            // Only RSS is told apart: any other FeedType value writes Atom with the Atom content
            // type.
            response.ContentType = _type == FeedType.RSS ? "application/rss+xml" : "application/atom+xml";
            // Disposing the writer flushes the XML into the response. With default settings the
            // response's own writer is left open.
            using (XmlWriter writer = XmlWriter.Create(response.Output))
            {
                if (_type == FeedType.RSS)
                    _feed.SaveAsRss20(writer);
                else
                    _feed.SaveAsAtom10(writer);
            }
        }
    }
}
