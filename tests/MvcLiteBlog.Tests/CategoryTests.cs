/*
 * Exercises category administration by sending requests through the BlogTest helpers. The tests
 * create, rename, delete and reorder categories, then read the result back through the public
 * widget, the author-only JSON list, the compose page and the published posts. Each test creates
 * the categories it checks before acting on them, so every assertion follows from steps taken in
 * that same test.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Web.Mvc;
using LiteBlog.Common.Entities;
using MvcLiteBlog.Models;
using Xunit;

namespace MvcLiteBlog.Tests
{
    public class CategoryTests : BlogTest
    {
        /// <summary>
        /// The list is read as "admin" because /Category/Get answers unauthorized without a user,
        /// as the first test asserts.
        /// </summary>
        private List<Category> Categories()
        {
            return Data<List<Category>>(Get("/Category/Get", "admin"));
        }

        [Fact]
        public void ManageAndGetNeedTheAuthor()
        {
            Assert.IsType<ViewResult>(Get("/Category/Manage", "admin"));
            Assert.IsType<HttpUnauthorizedResult>(Get("/Category/Manage"));
            Assert.IsType<HttpUnauthorizedResult>(Get("/Category/Get"));
        }

        [Fact]
        public void CreateAddsACategoryToTheWidgetAndToCompose()
        {
            Assert.Equal("Category 'News' is created", Data<ResultModel>(CreateCategory("News")).Message);
            Assert.Equal("News", Model<List<Category>>(Get("/Category/Widget")).Single().Name);
            Assert.Contains("\"Item1\":\"news\"", (string)((ViewResult)Get("/Post/Compose", "admin")).ViewBag.Json);
            // A second create with the same name is refused because the id comes from the name in
            // lower case ("News" gives "news"), as the compose JSON and this message both show.
            Assert.Equal("A category with the id 'news' exists", Data<ResultModel>(CreateCategory("News")).Message);
        }

        [Fact]
        public void UpdateRenamesOnTheCategoryPageAndThePosts()
        {
            CreateCategory("News");
            Publish("Hello", categories: News);
            // "olid" names the existing id. After renaming to "Latest", /news still resolves, so
            // the id stays "news" and only the name changes.
            var form = new NameValueCollection { { "olid", "news" }, { "Name", "Latest" }, { "Order", "1" } };
            Assert.Equal("Category 'Latest' is updated", Data<ResultModel>(Post("/Category/Update", form)).Message);

            Assert.Equal("Latest", ((ViewResult)Get("/news")).ViewBag.CategoryName);
            Assert.Equal("Latest", Posts(Get("/")).Single().Categories.Single().Name);
        }

        [Fact]
        public void DeleteRemovesTheCategory()
        {
            CreateCategory("News");
            Assert.Equal("Category 'News' is deleted", Data<ResultModel>(Post("/Category/Delete/news", new NameValueCollection())).Message);
            Assert.Empty(Categories());
        }

        [Fact]
        public void ReorderFollowsTheSequenceAndSkipsUnknownIds()
        {
            CreateCategory("A");
            CreateCategory("B");
            CreateCategory("C");
            // "x" matches no created category; the expected widget order B, A, C shows it is
            // skipped and the request does not fail.
            Post("/Category/Reorder", new NameValueCollection { { "order", "b,a,x,c" } });

            Assert.Equal(new[] { "B", "A", "C" }, Model<List<Category>>(Get("/Category/Widget")).Select(c => c.Name));
            // Orders are numbered from 1 along the given sequence, so B gets 1 and A gets 2.
            Assert.Equal(new[] { 1, 2 }, Categories().Take(2).Select(c => c.Order));
        }
    }
}
