/*
 * Runs the author's screens end to end through BlogTest: logging in and out, changing the
 * password, composing, saving drafts, previewing, publishing, editing, unpublishing and deleting
 * posts. It also checks that changes demand a POST that carries an anti-forgery token. The private
 * helpers read either what a view hands to knockout (ViewBag.Json, deserialized into matching
 * shapes) or the JSON data of an Ajax answer. Counts such as a single entry in Manage rely on the
 * shipped data holding no posts or drafts.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Web.Mvc;
using System.Web.Script.Serialization;
using System.Web.Security;
using LiteBlog.Common.Entities;
using MvcLiteBlog.Models;
using Xunit;

namespace MvcLiteBlog.Tests
{
    public class AuthorTests : BlogTest
    {
        /// <summary>
        /// Mirrors the pair the compose view serializes. Item1 is the draft being edited and Item2
        /// is the category list, each category read as a dictionary whose "Item2" entry is its
        /// name.
        /// </summary>
        private class ComposeModel
        {
            public DraftPost Item1 { get; set; }
            public List<Dictionary<string, string>> Item2 { get; set; }
        }

        /// <summary>
        /// Opens the compose screen as admin: an empty id asks for a new post, while a draft id or
        /// a post FileID opens that item for editing.
        /// </summary>
        private ComposeModel Compose(string id)
        {
            return new JavaScriptSerializer().Deserialize<ComposeModel>((string)((ViewResult)Get("/Post/Compose/" + id, "admin")).ViewBag.Json);
        }

        private List<PostInfo> Manage()
        {
            return new JavaScriptSerializer().Deserialize<List<PostInfo>>((string)((ViewResult)Get("/Post/Manage", "admin")).ViewBag.Json);
        }

        /// <summary>
        /// Saves through /Post/Save instead of publishing and returns the answer's Data, which the
        /// tests use as the draft id. The default time matches the one Publish uses.
        /// </summary>
        private string Save(string title, string time = "2026-12-01 10:00", string draftId = "")
        {
            return Data<ResultModelWithData<string>>(Publish(title, time, url: "/Post/Save", draftId: draftId)).Data;
        }

        /// <summary>
        /// Sends the login form as an anonymous user, with no anti-forgery token added.
        /// </summary>
        private ActionResult Login(string name, string password)
        {
            return Send("POST", "/Author/Login", new NameValueCollection { { "Name", name }, { "Password", password } }, null, null);
        }

        /// <summary>
        /// Joins a view's model-state errors with spaces, so a single error compares equal to its
        /// plain message.
        /// </summary>
        private static string Errors(ActionResult result)
        {
            return string.Join(" ", ((ViewResult)result).ViewData.ModelState.Values.SelectMany(v => v.Errors).Select(e => e.ErrorMessage));
        }

        /// <summary>
        /// A wrong password and an empty one each leave the login view with one error. The right
        /// password redirects and sets the forms cookie. A mismatched repeat refuses the change,
        /// and after the change only the new password is tried.
        /// </summary>
        [Fact]
        public void LogInLogOutAndChangePassword()
        {
            Assert.Equal("The login name or password is wrong", Errors(Login("admin", "wrong")));
            Assert.Equal("Please enter a password", Errors(Login("admin", "")));
            Assert.IsType<RedirectToRouteResult>(Login("admin", "admin"));
            Assert.NotEmpty(Context.Response.Cookies[FormsAuthentication.FormsCookieName].Value);
            Get("/Author/Logout", "admin");
            // Logout answers with the forms cookie set to expire in the past, which makes a
            // browser drop it.
            Assert.True(Context.Response.Cookies[FormsAuthentication.FormsCookieName].Expires < DateTime.Now);

            var form = new NameValueCollection { { "Name", "admin" }, { "Password", "admin" }, { "NewPassword", "secret" }, { "RepeatPassword", "other" } };
            Assert.Equal("The password entered should match the new password", Errors(Post("/Author/ChangePassword", form)));
            form["RepeatPassword"] = "secret";
            Assert.Equal("The password is changed", ((ViewResult)Post("/Author/ChangePassword", form)).ViewBag.Message);
            Assert.IsType<RedirectToRouteResult>(Login("admin", "secret"));
            // Get with no user makes an anonymous request, so Authorize on Compose answers
            // HttpUnauthorizedResult instead of the view.
            Assert.IsType<HttpUnauthorizedResult>(Get("/Post/Compose"));
        }

        /// <summary>
        /// A new compose has type New, today's UTC date in MM/dd/yyyy and the one category created.
        /// Reopening a saved draft by its id, or a published post by its FileID, loads that item,
        /// and the post's categories come back as OldCategories.
        /// </summary>
        [Fact]
        public void ComposeANewPostADraftOrAPublishedPost()
        {
            CreateCategory("News");
            ComposeModel compose = Compose(string.Empty);
            Assert.Equal(DraftType.New, compose.Item1.Type);
            Assert.Equal(DateTime.UtcNow.ToString("MM/dd/yyyy"), compose.Item1.FormattedTime);
            Assert.Equal("News", compose.Item2.Single()["Item2"]);

            Assert.Equal("Draft", Compose(Save("Draft")).Item1.Title);

            // Here the FileID and the category id come out as the lowercased title and name, so
            // 'Public' opens as 'public' and 'News' as 'news'.
            Publish("Public", categories: News);
            DraftPost published = Compose("public").Item1;
            Assert.Equal("public", published.FileID);
            Assert.Equal("news", published.OldCategories.Single().CatID);
        }

        /// <summary>
        /// The first save creates a draft whose id DraftPost.IsDraft recognizes and answers 'Saved
        /// at ...'. Saving again with that id updates the same draft, so Manage lists one entry
        /// with the new title. An empty title is refused and adds nothing.
        /// </summary>
        [Fact]
        public void SaveCreatesTheDraftThenUpdatesItAndRefusesAPostWithoutTitle()
        {
            var first = Data<ResultModelWithData<string>>(Publish("Draft", url: "/Post/Save"));
            Assert.StartsWith("Saved at ", first.Message);
            Assert.True(DraftPost.IsDraft(first.Data));
            Save("Draft 2", draftId: first.Data);
            Assert.Equal(new[] { "Draft 2" }, Manage().Select(p => p.Title));

            Assert.Equal("Please enter a title", Data<ResultModel>(Publish(string.Empty, url: "/Post/Save")).Message);
            Assert.Single(Manage());
        }

        /// <summary>
        /// Preview renders the saved draft as a Post, and the time 2026-03-05 10:00 comes back
        /// formatted as 05-Mar-2026.
        /// </summary>
        [Fact]
        public void PreviewShowsTheDraftWithItsLongDate()
        {
            Post post = Model<Post>(Get("/Post/Preview/" + Save("Draft", "2026-03-05 10:00"), "admin"));
            Assert.Equal("Draft", post.Title);
            Assert.Equal("05-Mar-2026", post.FormattedTime);
        }

        /// <summary>
        /// Publishing a saved draft uses it up, so Manage then holds the post alone, written by
        /// admin. Publishing again with fileId 'hello' edits that post, and the new category list
        /// replaces the old one: the post leaves news and appears under other.
        /// </summary>
        [Fact]
        public void PublishShowsThePostAndAnEditMovesItBetweenCategories()
        {
            CreateCategory("News");
            CreateCategory("Other");
            string draftId = Save("Hello");
            Assert.Equal("'Hello' is published", Data<ResultModel>(Publish("Hello", categories: News, draftId: draftId)).Message);
            Assert.Equal("admin", Posts(Get("/")).Single().Author);
            Assert.Single(Posts(Get("/news")));
            Assert.Single(Manage());

            Publish("Hello again", categories: "[{\"CatID\":\"other\"}]", fileId: "hello");
            Assert.Equal("Hello again", Posts(Get("/")).Single().Title);
            Assert.Empty(Posts(Get("/news")));
            Assert.Single(Posts(Get("/other")));
        }

        /// <summary>
        /// Unpublishing removes the post from the home page and answers the id of the draft it
        /// becomes, which Manage then lists in its place.
        /// </summary>
        [Fact]
        public void UnpublishTurnsThePostIntoADraft()
        {
            Publish("Hello");
            var result = Data<ResultModelWithData<string>>(Post("/Post/Unpublish/hello", new NameValueCollection { { "title", "Hello" } }));
            Assert.Equal("'Hello' is unpublished", result.Message);
            Assert.Empty(Posts(Get("/")));
            Assert.Equal(result.Data, Manage().Single().FileID);
        }

        /// <summary>
        /// A GET to any changing action finds no action, and the not-found page answers. A POST
        /// without the token makes Unpublish throw HttpAntiForgeryException, while the three
        /// deletes answer a JSON ResultModel whose Result is false. Through all of this the post
        /// stays in news.
        /// </summary>
        [Fact]
        public void ChangesAreRefusedByGetOrWithoutTheAntiForgeryToken()
        {
            CreateCategory("News");
            Publish("Hello", categories: News);
            Assert.Equal("PageNotFound", ViewName(Get("/Post/Unpublish/hello?title=Hello", "admin")));
            Assert.Throws<HttpAntiForgeryException>(() => Send("POST", "/Post/Unpublish/hello", new NameValueCollection(), "admin", null));
            foreach (string url in new[] { "/Post/Delete/hello", "/Post/DeleteAttachment/a.txt?fileId=hello", "/Category/Delete/news" })
            {
                Assert.Equal("PageNotFound", ViewName(Get(url, "admin")));
                Assert.False(Data<ResultModel>(Send("POST", url, new NameValueCollection(), "admin", null)).Result);
            }
            Assert.Single(Posts(Get("/news")));
        }

        /// <summary>
        /// Manage lists the draft ahead of the post and formats the post's time as 05-Mar-2026.
        /// Update, keyed by olid, renames the post and sets its categories without publishing
        /// again.
        /// </summary>
        [Fact]
        public void ManageListsPostsAndDraftsAndUpdatesTitleAndCategoriesInPlace()
        {
            CreateCategory("News");
            Publish("Hello", "2026-03-05 10:00");
            Save("Draft");
            Assert.Equal(new[] { "Draft", "Hello" }, Manage().Select(p => p.Title));
            Assert.Equal("05-Mar-2026", Manage().Last().FormattedTime);

            var form = new NameValueCollection { { "olid", "hello" }, { "Title", "Renamed" }, { "Categories", News } };
            Assert.Equal("'Renamed' is updated", Data<ResultModel>(Post("/Post/Update", form)).Message);
            Assert.Equal("Renamed", Posts(Get("/news")).Single().Title);
        }

        /// <summary>
        /// Delete answers with the title it removed. Afterwards the post is neither in Manage nor
        /// shown, and its URL gives the not-found view.
        /// </summary>
        [Fact]
        public void DeleteRemovesThePost()
        {
            Publish("Hello");
            Assert.Equal("'Hello' is deleted", Data<ResultModel>(Post("/Post/Delete/hello", new NameValueCollection())).Message);
            Assert.Empty(Manage());
            Assert.Equal("PageNotFound", ViewName(Get("/Post/hello")));
        }
    }
}
