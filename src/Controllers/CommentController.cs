/*
 * Handles comment moderation and posting. Approve, Reject and Delete accept one id or a
 * comma-separated list, act on each id in turn, and report a single or "Multi" result depending on
 * how many pieces the split produced. Create accepts anonymous posts and sets the author flag, IP
 * and time on the server before storing the comment. Update rebuilds Time from the submitted
 * FormattedTime text. Recent and Widget show approved comments only.
 */
using System;
using System.Collections.Generic;
using System.Web.Mvc;
using LiteBlog.Components;
using LiteBlog.Components.Contracts;
using LiteBlog.Common.Entities;
using System.Linq;
using LiteBlog.Components.Enums;
using MvcLiteBlog.Filters;
using MvcLiteBlog.Helpers;
using MvcLiteBlog.Models;

namespace MvcLiteBlog.Controllers {
    public class CommentController : CompController<Comment, string> {
        public CommentController(ICommentComp commentComp, ISettingsComp settingsComp)
            : base(commentComp) {
            _commentComponent = commentComp;
            _settingsComponent = settingsComp;
        }

        [AjaxExceptionFilter, Authorize, HttpPost, ValidateAntiForgeryToken]
        public ActionResult Approve(string id) {
            // Empty entries are kept, so "a,,b" passes an empty id to Approve and "a," counts as
            // two ids.
            string[] ids = id.Split(new[] { ',' });
            foreach (string commentId in ids) {
                _commentComponent.Approve(commentId);
            }

            // For example, "a,b" gives ApproveSucceededMulti and "a" gives ApproveSucceeded.
            MethodResult result = ids.Length > 1 ? MethodResult.ApproveSucceededMulti : MethodResult.ApproveSucceeded;
            ResultModel model = GetResultModel(result, string.Empty);
            return Json(model, JsonRequestBehavior.AllowGet);
        }

        [AjaxExceptionFilter, Authorize, HttpPost, ValidateAntiForgeryToken]
        public ActionResult Reject(string id) {
            string[] ids = id.Split(new[] { ',' });
            foreach (string commentId in ids) {
                _commentComponent.Reject(commentId);
            }

            MethodResult result = ids.Length > 1 ? MethodResult.RejectSucceededMulti : MethodResult.RejectSucceeded;
            ResultModel model = GetResultModel(result, string.Empty);
            return Json(model, JsonRequestBehavior.AllowGet);
        }

        // Private fields
        ISettingsComp _settingsComponent;
        ICommentComp _commentComponent;

        /// <summary>
        /// Creates a new comment
        /// </summary>
        /// <param name="comment"></param>
        /// <returns></returns>
        [AllowAnonymous, ValidateInput(false)]
        public override ActionResult Create(Comment comment) {
            // Check whether the current user is the blog author
            comment.IsAuthor = User.Identity.IsAuthenticated; // If the user is logged in they're the author

            // Set ip and time
            comment.Ip = Request.UserHostAddress;
            // IsAuthor, Ip and Time are overwritten from the request, so client-sent values for
            // these fields are ignored.
            comment.Time = DateTimeHelper.Now;

            MethodResult result = _component.Create(comment);

            ResultModel rm = GetResultModel(result, string.Empty);
            // The response echoes the comment with its server-set fields, alongside the create
            // result.
            var model = new ResultModelWithData<Comment>(rm, comment);
            return Json(model, JsonRequestBehavior.AllowGet);
        }

        public override ActionResult Delete(string id) {
            // Same split rule as Approve: every piece, empty or not, is passed to Delete.
            var ids = id.Split(new[] { ',' });
            foreach (string commentId in ids) {
                _component.Delete(commentId);
            }

            MethodResult result = ids.Length > 1 ? MethodResult.DeleteSucceededMulti : MethodResult.DeleteSucceeded;
            ResultModel model = GetResultModel(result, string.Empty);
            return Json(model, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Gets all comments
        /// </summary>
        [HttpGet]
        public override ActionResult Manage() {
            // The view gets no model; it reads the whole comment list as JSON from ViewBag.Json.
            List<Comment> comments = _component.Get();

            var jss = new System.Web.Script.Serialization.JavaScriptSerializer();
            ViewBag.Json = jss.Serialize(comments);

            return View();
        }

        // Updates an existing comment with an encoded date time
        [ValidateInput(false)]
        public override ActionResult Update(string olid, Comment model) {
            // FormattedTime must match ConfigComp.DateFormat exactly, or ParseExact throws; a null
            // provider means the current culture is used. Time has to be set before the base
            // Update stores the model.
            model.Time = DateTime.ParseExact(model.FormattedTime, ConfigComp.DateFormat, null);
            return base.Update(olid, model);
        }

        public ActionResult Recent() {
            // Shows every approved comment, in the order GetApproved returns them.
            List<Comment> comments = _commentComponent.GetApproved();
            return View(comments);
        }

        /// <summary>
        /// The comment widget
        /// </summary>
        /// <returns></returns>
        public ActionResult Widget() {
            // Takes the first ten approved comments, in GetApproved's order.
            IEnumerable<Comment> comments = _commentComponent.GetApproved().Take(10);
            return PartialView("Widget", comments);
        }
    }
}
