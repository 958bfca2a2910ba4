using System.ComponentModel.DataAnnotations;

namespace MvcLiteBlog.Models {
    // ReSharper disable ClassNeverInstantiated.Global
    public class LoginModel {
    // ReSharper restore ClassNeverInstantiated.Global
        /// <summary>
        /// Default ctor
        /// </summary>
        public LoginModel() {
            // These start empty rather than null before binding. Required still rejects empty
            // strings, so a blank form fails validation.
            Name = string.Empty;
            Password = string.Empty;
        }

        /// <summary>
        /// Current password
        /// </summary>
        [Required(ErrorMessage = "Please enter a password")]
        public string Password { get; set; }

        /// <summary>
        /// Login Name
        /// </summary>
        [Required(ErrorMessage = "Please enter a login name")]
        public string Name { get; set; }
    }

    // ReSharper disable ClassNeverInstantiated.Global
    public class ChangePasswordModel : LoginModel {
    // ReSharper restore ClassNeverInstantiated.Global
        /// <summary>
        /// Default ctor
        /// </summary>
        public ChangePasswordModel() {
            // Both values start empty. Required and Compare still make the user enter matching
            // non-empty values.
            NewPassword = RepeatPassword = string.Empty;
        }

        /// <summary>
        /// New password
        /// </summary>
        [Required(ErrorMessage = "Please enter a new password")]
        public string NewPassword { get; set; }

        /// <summary>
        /// Repeat password
        /// </summary>
        [Required(ErrorMessage = "Please enter the new password again")]
        [System.Web.Mvc.Compare("NewPassword", ErrorMessage = "The password entered should match the new password")]
        public string RepeatPassword { get; set; }
    }
}
