/*
 * Drives the comment workflow from both sides. A reader's comment posted to /Comment/Create is
 * held for moderation, while an author's comment is approved at once. The author then approves,
 * rejects, deletes or edits comments through the management actions. Comment sends the create form
 * for the post "hello", Manage reads the moderation list from the Manage view's JSON, and
 * OnThePost reads the comment texts carried in the post page's JSON. Tests that read the post page
 * publish "Hello" first.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading;
using System.Web.Mvc;
using System.Web.Script.Serialization;
using LiteBlog.Common.Entities;
using LiteBlog.Components;
using MvcLiteBlog.Models;
using Xunit;

namespace MvcLiteBlog.Tests
{
    public class CommentTests : BlogTest
    {
        private ResultModelWithData<Comment> Comment(string text, string user = null)
        {
            // The short pause keeps consecutive comments from sharing a time, which the
            // newest-first orderings asserted below depend on.
            Thread.Sleep(5);
            // FileID "hello" is the id that Publish("Hello") yields. The form carries no IsAuthor
            // field, so authorship comes from the user passed to Send.
            var form = new NameValueCollection { { "FileID", "hello" }, { "Name", "Reader" }, { "Text", text } };
            return Data<ResultModelWithData<Comment>>(Send("POST", "/Comment/Create", form, user, null));
        }

        private List<Comment> Manage()
        {
            // ViewBag.Json holds the list as a JSON string rather than a model, so it is
            // deserialized here with JavaScriptSerializer.
            return new JavaScriptSerializer().Deserialize<List<Comment>>((string)((ViewResult)Get("/Comment/Manage", "admin")).ViewBag.Json);
        }

        private IEnumerable<string> OnThePost()
        {
            // Only comments carried in the post's JSON count here. A pending reader comment is
            // left out and an approved one is included.
            string json = ((ViewResult)Get("/Post/hello")).ViewBag.Json;
            return new JavaScriptSerializer().Deserialize<Post>(json).Comments.Select(c => c.Text);
        }

        [Fact]
        public void AReadersCommentWaitsForModerationAndTheAuthorsIsApprovedAtOnce()
        {
            Publish("Hello");
            ResultModelWithData<Comment> pending = Comment("First");
            Assert.Equal("Thank you, your comment awaits moderation", pending.Message);
            // The IP is recorded on the comment by the server; the form sends none.
            Assert.Equal("10.1.2.3", pending.Data.Ip);
            Assert.False(pending.Data.IsApproved);
            // Posting IsAuthor=true as an anonymous reader must not mark the comment as the
            // author's.
            var spoof = new NameValueCollection { { "FileID", "hello" }, { "Name", "Reader" }, { "Text", "Spoof" }, { "IsAuthor", "true" } };
            Assert.False(Data<ResultModelWithData<Comment>>(Send("POST", "/Comment/Create", spoof, null, null)).Data.IsAuthor);

            Assert.True(Comment("Mine", "admin").Data.IsApproved);
            // Only "Mine" appears because "First" and "Spoof" are still pending, so the post page
            // omits them.
            Assert.Equal(new[] { "Mine" }, OnThePost());
        }

        [Fact]
        public void RecentShowsApprovedCommentsNewestFirst()
        {
            Comment("a", "admin");
            Comment("b");
            Comment("c", "admin");
            // "b" is a reader's comment and stays pending, so Recent lists only the approved ones,
            // newest first: "c" then "a".
            Assert.Equal(new[] { "c", "a" }, Model<List<Comment>>(Get("/Comment/Recent")).Select(c => c.Text));
        }

        [Fact]
        public void ManageListsPendingAndApprovedCommentsWithTheirFormattedTime()
        {
            Comment("a");
            Comment("b", "admin");
            // Manage includes both the pending "a" and the approved "b", newest first.
            Assert.Equal(new[] { "b", "a" }, Manage().Select(c => c.Text));
            // ParseExact throws on any other shape, so every FormattedTime must match
            // ConfigComp.DateFormat.
            Assert.All(Manage(), c => DateTime.ParseExact(c.FormattedTime, ConfigComp.DateFormat, null));
        }

        [Fact]
        public void ApproveAndRejectOneOrSeveral()
        {
            Publish("Hello");
            Comment("a");
            Comment("b");
            // The ids come from Manage in newest-first order, so ids[0] belongs to "b".
            string[] ids = Manage().Select(c => c.ID).ToArray();

            Assert.Equal("The comment is approved", Data<ResultModel>(Post("/Comment/Approve/" + ids[0], new NameValueCollection())).Message);
            // A comma-joined list selects several comments and makes the message plural. Approving
            // "b" again inside the list is accepted.
            Assert.Equal("The comments are approved", Data<ResultModel>(Post("/Comment/Approve/" + string.Join(",", ids), new NameValueCollection())).Message);
            Assert.Equal(2, OnThePost().Count());

            Assert.Equal("The comment is rejected", Data<ResultModel>(Post("/Comment/Reject/" + ids[0], new NameValueCollection())).Message);
            // Rejecting approved comments takes them off the post page and out of the widget.
            Assert.Equal("The comments are rejected", Data<ResultModel>(Post("/Comment/Reject/" + string.Join(",", ids), new NameValueCollection())).Message);
            Assert.Empty(OnThePost());
            Assert.Empty(Model<IEnumerable<Comment>>(Get("/Comment/Widget")));
        }

        [Fact]
        public void DeleteOneOrSeveral()
        {
            Comment("a");
            Comment("b");
            Comment("c");
            string[] ids = Manage().Select(c => c.ID).ToArray();

            Assert.Equal("The comment is deleted", Data<ResultModel>(Post("/Comment/Delete/" + ids[0], new NameValueCollection())).Message);
            Assert.Equal("The comments are deleted", Data<ResultModel>(Post("/Comment/Delete/" + ids[1] + "," + ids[2], new NameValueCollection())).Message);
            Assert.Empty(Manage());
        }

        [Fact]
        public void UpdateChangesTheTextAndTheTimeFromItsFormattedTime()
        {
            Comment("a");
            // The new time is given as FormattedTime text. The assertions after the update show it
            // is parsed and formatted back to the same string.
            var form = new NameValueCollection { { "olid", Manage()[0].ID }, { "Name", "Reader" }, { "Text", "edited" }, { "FormattedTime", "2026-01-02 03:04" } };
            Assert.Equal("The comment is updated", Data<ResultModel>(Post("/Comment/Update", form)).Message);

            Comment comment = Manage().Single();
            Assert.Equal("edited", comment.Text);
            Assert.Equal("2026-01-02 03:04", comment.FormattedTime);
        }

        [Fact]
        public void ModerationNeedsTheAuthorAndAPostWithTheAntiForgeryToken()
        {
            Assert.IsType<HttpUnauthorizedResult>(Get("/Comment/Manage"));
            foreach (string url in new[] { "/Comment/Approve/x", "/Comment/Reject/x", "/Comment/Delete/x", "/Comment/Update" })
                Assert.IsType<HttpUnauthorizedResult>(Post(url, new NameValueCollection(), null));
            // Even for the author, a GET on these actions renders PageNotFound. A POST sent
            // through Send with null as its last argument is refused with Result false, while Post
            // succeeds in the other tests.
            foreach (string url in new[] { "/Comment/Approve/x", "/Comment/Reject/x", "/Comment/Delete/x" })
            {
                Assert.Equal("PageNotFound", ViewName(Get(url, "admin")));
                Assert.False(Data<ResultModel>(Send("POST", url, new NameValueCollection(), "admin", null)).Result);
            }
        }
    }
}
