using System.Collections.Generic;
using System.Collections.Specialized;
using System.Web.Mvc;
using LiteBlog.Common.Entities;
using MvcLiteBlog.Controllers;
using Xunit;

namespace MvcLiteBlog.Tests
{
    public class HomeTests : BlogTest
    {
        [Fact]
        public void StartupRoutesHomeAndCategoriesThroughTheFactory()
        {
            var home = (ViewResult)Get("/");
            Assert.Equal("[]", home.ViewBag.Json);

            Post("/Category/Create", new NameValueCollection { { "Name", "News" } });
            var category = (ViewResult)Get("/news");
            Assert.Equal("News", category.ViewBag.CategoryName);

            var notFound = (ViewResult)Get("/no/such/thing/here");
            Assert.Equal("PageNotFound", notFound.ViewName);
            Assert.Equal(404, Response.StatusCode);
        }
    }
}
