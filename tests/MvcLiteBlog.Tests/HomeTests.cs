/*
 * Checks startup routing: an empty blog's home page gives "[]" JSON, a category id such as "news"
 * is served as a top-level path, and an unmatched path renders PageNotFound.
 */
using System.Web.Mvc;
using Xunit;

namespace MvcLiteBlog.Tests
{
    public class HomeTests : BlogTest
    {
        [Fact]
        public void StartupRoutesHomeAndCategoriesThroughTheFactory()
        {
            Assert.Equal("[]", ((ViewResult)Get("/")).ViewBag.Json);

            CreateCategory("News");
            Assert.Equal("News", ((ViewResult)Get("/news")).ViewBag.CategoryName);

            Assert.Equal("PageNotFound", ViewName(Get("/no/such/thing/here")));
            // The status is read from the shared Context after the request, so the 404 is set on
            // the response as well as chosen as the view.
            Assert.Equal(404, Context.Response.StatusCode);
        }
    }
}
