/*
 * Covers what a reader sees: the home, category, post, archive and page views, the RSS and Atom
 * feeds, the sidebar widgets, the statistics page, the title control, the error page and the pages
 * served to crawlers. Posts are published at chosen times so that ordering and paging can be
 * predicted. Counters kept by StatComp are read before a request and again after it, so each check
 * is on the increment and not on an absolute count. Feed runs the action result against the shared
 * Context and parses what was written to the response.
 */
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Web.Script.Serialization;
using System.Web.Mvc;
using System.Xml.Linq;
using LiteBlog.Common.Entities;
using LiteBlog.Components;
using MvcLiteBlog.Models;
using Xunit;

namespace MvcLiteBlog.Tests
{
    public class ReaderTests : BlogTest
    {
        [Fact]
        public void HomeShowsTheNewestPublishedPostsFirst()
        {
            for (int day = 1; day <= 6; day++)
                Publish("Post " + day, "2026-12-0" + day + " 10:00");
            // A post saved without publishing is a draft and must not appear on the home page.
            Post("/Post/Save", new System.Collections.Specialized.NameValueCollection { { "Title", "Draft" }, { "Categories", "[]" }, { "OldCategories", "[]" }, { "Documents", "[]" } });

            // Six posts are published but the home page lists five, newest first, so "Post 1"
            // falls off.
            Assert.Equal(new[] { "Post 6", "Post 5", "Post 4", "Post 3", "Post 2" }, Posts(Get("/")).Select(p => p.Title));
        }

        [Fact]
        public void CategoryPageShowsItsPostsAndNameAndAnUnknownIdIsNotFound()
        {
            CreateCategory("News");
            Publish("In the news", categories: News);
            Publish("Elsewhere");

            var page = (ViewResult)Get("/news");
            Assert.Equal("News", page.ViewBag.CategoryName);
            Assert.Equal(new[] { "In the news" }, Posts(page).Select(p => p.Title));
            Assert.Equal("PageNotFound", ViewName(Get("/Category/Index/nope")));
        }

        [Fact]
        public void GetMoreAnswersTheNextPageOfACategoryAndFailsPastTheLast()
        {
            CreateCategory("News");
            for (int day = 1; day <= 7; day++)
                Publish("Post " + day, "2026-12-0" + day + " 10:00", News);

            // Seven posts with five to a page: page 1, the second page, holds Post 2 and Post 1.
            // Page 2 starts past the last post, so its Result is false.
            var more = Data<ResultModelWithData<List<Post>>>(Get("/Category/GetMore?id=news&page=1"));
            Assert.True(more.Result);
            Assert.Equal(new[] { "Post 2", "Post 1" }, more.Data.Select(p => p.Title));
            Assert.False(Data<ResultModelWithData<List<Post>>>(Get("/Category/GetMore?id=news&page=2")).Result);
        }

        [Fact]
        public void PostPageShowsThePostRedirectsOtherSpellingsAndCountsVisits()
        {
            Publish("Hello World");
            Stat stat = new StatComp().Load();
            // Visits for the post are summed before the request, so the check holds whatever count
            // was there already.
            int visits = stat.PageVisits.Where(v => v.FileID == "hello-world").Sum(v => v.Count);

            string json = ((ViewResult)Get("/Post/hello-world")).ViewBag.Json;
            Assert.Equal("Hello World", new JavaScriptSerializer().Deserialize<Post>(json).Title);
            Assert.Equal(visits + 1, stat.PageVisits.Single(v => v.FileID == "hello-world").Count);
            // A differently cased id redirects to the lower-case id instead of rendering the post.
            Assert.Equal("hello-world", ((RedirectToRouteResult)Get("/Post/Hello-World")).RouteValues["id"]);
            Assert.Equal("PageNotFound", ViewName(Get("/Post/nothing")));
        }

        [Fact]
        public void ArchiveShowsTheMonthsPostsAndAMonthWithoutIsNotFound()
        {
            Publish("March", "2026-03-05 10:00");
            Publish("April", "2026-04-05 10:00");

            // "/2026/3" is the archive for March 2026. April's post is left out, and a month with
            // no posts is not found.
            Assert.Equal(new[] { "March" }, Model<List<Post>>(Get("/2026/3")).Select(p => p.Title));
            Assert.Equal("PageNotFound", ViewName(Get("/2026/5")));
        }

        [Fact]
        public void PageShowsAPublishedPage()
        {
            Assert.Equal("About", Model<Page>(Get("/Page/about")).Title);
            Assert.Equal("PageNotFound", ViewName(Get("/Page/none")));
        }

        [Fact]
        public void FeedsAreRssAndAtomOfTheNewestPostsAndCountReads()
        {
            Publish("Feed post");
            // Each feed request raises the Feeds counter, so fetching RSS and then Atom adds 2.
            int feeds = new StatComp().Load().Feeds;

            XElement rss = Feed("/Rss").Element("channel");
            Assert.Equal("Lite Blog", (string)rss.Element("title"));
            Assert.Equal("Feed post", (string)rss.Element("item").Element("title"));
            // Atom elements live in the Atom namespace, so their names must be qualified to be
            // found.
            XNamespace atom = "http://www.w3.org/2005/Atom";
            XElement entry = Feed("/Atom").Element(atom + "entry");
            Assert.Equal("admin", (string)entry.Element(atom + "author").Element(atom + "name"));
            Assert.Equal(feeds + 2, new StatComp().Load().Feeds);
        }

        private XElement Feed(string url)
        {
            // A feed action writes XML straight to the response instead of carrying a model. The
            // result is therefore executed against the test Context and the written output is
            // parsed.
            Get(url).ExecuteResult(new ControllerContext { HttpContext = Context });
            return XDocument.Parse(Context.Response.Output.ToString()).Root;
        }

        [Fact]
        public void WidgetsShowCategoriesInOrderTenCommentsHitsAndVisits()
        {
            CreateCategory("B");
            CreateCategory("A");
            // The widget follows creation order, not the alphabet: B was created first.
            Assert.Equal(new[] { "B", "A" }, Model<List<Category>>(Get("/Category/Widget")).Select(c => c.Name));

            Publish("Hello");
            for (int i = 0; i < 11; i++)
                Post("/Comment/Create", new System.Collections.Specialized.NameValueCollection { { "FileID", "hello" }, { "Text", "c" + i } });
            // Eleven comments are posted but the widget shows ten.
            Assert.Equal(10, Model<IEnumerable<Comment>>(Get("/Comment/Widget")).Count());

            int hits = new StatComp().Load().Hits;
            // Loading the widget itself counts as a hit, so its model shows one more than the
            // count read before.
            Assert.Equal(hits + 1, Model<Stat>(Get("/Home/Widget")).Hits);

            Get("/Post/hello");
            // The "top" widget lists visited posts by title once /Post/hello has been requested.
            Assert.Contains(Model<IEnumerable<PageVisit>>(Get("/Post/Widget/top")), v => v.Title == "Hello");
        }

        [Fact]
        public void StatisticsShowVisitsPerPost()
        {
            Publish("Hello");
            Get("/Post/hello");
            Assert.Contains(Model<Stat>(Get("/Home/Statistics")).PageVisits, v => v.FileID == "hello" && v.Count > 0);
        }

        [Fact]
        public void TitleControlShowsNamePagesSkinsAndTheChosenSkin()
        {
            var title = Model<TitleModel>(Get("/Home/Title"));
            Assert.Equal("Lite Blog", title.Title);
            Assert.Equal("About", title.Pages.Single().Title);
            Assert.Equal(4, title.Skins.Count);
            // the settings' skin; .ci/run checks the Skin cookie on the started blog
            Assert.Equal(Color.FromArgb(0, 158, 73), title.Skin);
        }

        [Fact]
        public void AThrowingPageActionShowsTheErrorPage()
        {
            Assert.IsType<ViewResult>(Get("/Home/Error"));
            // Overwriting Categories.xml with text that is not XML makes the widget action throw.
            // The exception is shown as the Error view instead of propagating.
            File.WriteAllText(Path.Combine(ConfigComp.Load().DataPath, "Categories.xml"), "broken");
            Assert.Equal("Error", ViewName(Get("/Category/Widget")));
        }

        [Fact]
        public void CrawlersGetThePostsWrittenOut()
        {
            CreateCategory("News");
            Publish("Crawled", categories: News);

            foreach (string url in new[] { "/", "/news", "/Post/crawled" })
            {
                // A crawler user agent gets the "Posts" view with the posts as its model on the
                // home, category and post pages. A normal request to "/" gets the default view,
                // whose name is empty.
                ActionResult page = Get(url, agent: "Mozilla/5.0 (compatible; Googlebot/2.1)");
                Assert.Equal("Posts", ViewName(page));
                Assert.Equal("Crawled", Model<IEnumerable<Post>>(page).Single().Title);
            }
            Assert.Equal(string.Empty, ViewName(Get("/")));
        }
    }
}
