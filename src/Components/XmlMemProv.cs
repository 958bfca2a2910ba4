/*
 * Membership provider for the blog's authors, backed by an XML file of User elements whose Name
 * and Password attributes hold the user name and a Base64 SHA-256 hash of the UTF-8 password.
 * Validation and password change load the file, find the user whose name matches ignoring case and
 * whose stored hash equals the hash of the given password, and the change rewrites the file. The
 * settings report no lockout, no reset and no retrieval, and every other operation throws
 * NotSupportedException.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Web.Security;
using System.Xml.Linq;

namespace LiteBlog.Components
{
    /// <summary>
    /// Membership for the blog's author accounts, kept in Users.xml under the data path with
    /// SHA-256 password hashes. Only validating and changing passwords are supported.
    /// </summary>
    public class XmlMemProv : MembershipProvider
    {
        /// <summary>
        /// Null until a config with DataPath arrives; then UsersFile falls back to the configured
        /// data path.
        /// </summary>
        private string _dataPath;

        /// <summary>
        /// Called by ASP.NET from Web.config, then again with DataPath and Timezone at startup
        /// </summary>
        public override void Initialize(string name, NameValueCollection config)
        {
            // ProviderBase refuses a second Initialize, so only the first call reaches the base;
            // later calls just update the data path.
            if (Name == null)
                base.Initialize(name, config);
            // Keeps the earlier path when this config has no DataPath.
            _dataPath = config["DataPath"] ?? _dataPath;
        }

        private string UsersFile
        {
            get { return Path.Combine(_dataPath ?? ConfigComp.Load().DataPath, "Users.xml"); }
        }

        private static string Hash(string password)
        {
            // A null password hashes like an empty one.
            using (var sha = SHA256.Create())
                return Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(password ?? string.Empty)));
        }

        private XElement FindUser(XDocument users, string username, string password)
        {
            // The first element matching both the name, ignoring case, and the password hash.
            return users.Root.Elements("User").FirstOrDefault(u =>
                string.Equals((string)u.Attribute("Name"), username, StringComparison.OrdinalIgnoreCase) &&
                (string)u.Attribute("Password") == Hash(password));
        }

        public override bool ValidateUser(string username, string password)
        {
            // The file is read on every call.
            return FindUser(XDocument.Load(UsersFile), username, password) != null;
        }

        public override bool ChangePassword(string username, string oldPassword, string newPassword)
        {
            // The file is loaded once so the found element can be changed in place and the same
            // document saved.
            XDocument users = XDocument.Load(UsersFile);
            XElement user = FindUser(users, username, oldPassword);
            // A wrong old password returns false and leaves the file unchanged.
            if (user == null)
                return false;
            user.SetAttributeValue("Password", Hash(newPassword));
            users.Save(UsersFile);
            return true;
        }

        public override string ApplicationName { get; set; }
        /// <summary>
        /// No reset or retrieval, since only hashes are stored.
        /// </summary>
        public override bool EnablePasswordReset { get { return false; } }
        public override bool EnablePasswordRetrieval { get { return false; } }
        /// <summary>
        /// These values turn lockout off; ASP.NET reads them, and this class does not check
        /// attempts.
        /// </summary>
        public override int MaxInvalidPasswordAttempts { get { return int.MaxValue; } }
        public override int MinRequiredNonAlphanumericCharacters { get { return 0; } }
        /// <summary>
        /// A reported minimum; ChangePassword here does not enforce it.
        /// </summary>
        public override int MinRequiredPasswordLength { get { return 1; } }
        public override int PasswordAttemptWindow { get { return 0; } }
        public override MembershipPasswordFormat PasswordFormat { get { return MembershipPasswordFormat.Hashed; } }
        public override string PasswordStrengthRegularExpression { get { return string.Empty; } }
        public override bool RequiresQuestionAndAnswer { get { return false; } }
        public override bool RequiresUniqueEmail { get { return false; } }
        /// <summary>
        /// Creating, finding, listing, unlocking and updating users are not supported.
        /// </summary>
        public override bool ChangePasswordQuestionAndAnswer(string u, string p, string q, string a) { throw new NotSupportedException(); }
        public override MembershipUser CreateUser(string u, string p, string e, string q, string a, bool ok, object key, out MembershipCreateStatus status) { throw new NotSupportedException(); }
        public override bool DeleteUser(string u, bool all) { throw new NotSupportedException(); }
        public override MembershipUserCollection FindUsersByEmail(string e, int i, int s, out int t) { throw new NotSupportedException(); }
        public override MembershipUserCollection FindUsersByName(string u, int i, int s, out int t) { throw new NotSupportedException(); }
        public override MembershipUserCollection GetAllUsers(int i, int s, out int t) { throw new NotSupportedException(); }
        public override int GetNumberOfUsersOnline() { throw new NotSupportedException(); }
        public override string GetPassword(string u, string a) { throw new NotSupportedException(); }
        public override MembershipUser GetUser(string u, bool online) { throw new NotSupportedException(); }
        public override MembershipUser GetUser(object key, bool online) { throw new NotSupportedException(); }
        public override string GetUserNameByEmail(string e) { throw new NotSupportedException(); }
        public override string ResetPassword(string u, string a) { throw new NotSupportedException(); }
        public override bool UnlockUser(string u) { throw new NotSupportedException(); }
        public override void UpdateUser(MembershipUser user) { throw new NotSupportedException(); }
    }
}
