/*
 * Handles the author's forms login and logout and the signed-in author's password change, checking
 * credentials through the configured membership provider.
 */
using System;
using System.Web;
using System.Web.Mvc;
using System.Web.Security;
using MvcLiteBlog.Models;
using MvcLiteBlog.Resources;

namespace MvcLiteBlog.Controllers
{
    /// <summary>
    /// The author's forms login, logout and change of password
    /// </summary>
    public class AuthorController : BaseController
    {
        [HttpGet]
        public ActionResult Login()
        {
            return View(new LoginModel());
        }

        [HttpPost]
        public ActionResult Login(LoginModel model, string returnUrl)
        {
            // Credentials are checked only when the form is valid, and a failure becomes a
            // form-wide error.
            if (ModelState.IsValid && !Membership.ValidateUser(model.Name, model.Password))
                ModelState.AddModelError(string.Empty, AuthorMessages.Failure);
            if (!ModelState.IsValid)
                return View(model);

            // Not persistent, so the ticket ends with the browser session.
            Response.Cookies.Add(FormsAuthentication.GetAuthCookie(model.Name, false));
            // Only local return URLs are followed; any other goes to post management.
            if (Url.IsLocalUrl(returnUrl))
                return Redirect(returnUrl);
            return RedirectToAction("Manage", "Post");
        }

        public ActionResult Logout()
        {
            // Replaces the forms cookie with an empty one dated a year back, so the browser drops
            // it.
            Response.Cookies.Add(new HttpCookie(FormsAuthentication.FormsCookieName, string.Empty) { Expires = DateTime.Now.AddYears(-1) });
            return RedirectToAction("Index", "Home");
        }

        [HttpGet, Authorize]
        public ActionResult ChangePassword()
        {
            return View(new ChangePasswordModel { Name = User.Identity.Name });
        }

        [HttpPost, Authorize]
        public ActionResult ChangePassword(ChangePasswordModel model)
        {
            // The name comes from the signed-in identity, not from the posted model.
            if (ModelState.IsValid && !Membership.Provider.ChangePassword(User.Identity.Name, model.Password, model.NewPassword))
                ModelState.AddModelError(string.Empty, AuthorMessages.Failure);
            // The success message shows only when the form is valid and the change succeeded.
            ViewBag.Message = ModelState.IsValid ? AuthorMessages.UpdateSuccess : null;
            return View(model);
        }
    }
}
