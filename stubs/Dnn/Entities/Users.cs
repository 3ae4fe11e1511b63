// Stand-in for DNN's users, membership and profiles: users, passwords and profile properties held by the in-memory site.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using DotNetNuke.Abstractions.Users;
using DotNetNuke.Data;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Profile;
using DotNetNuke.Framework;
using DotNetNuke.Security.Membership;
using DotNetNuke.Services.Tokens;

namespace DotNetNuke.Security.Membership
{
    public enum UserLoginStatus { LOGIN_FAILURE = 0, LOGIN_SUCCESS = 1, LOGIN_SUPERUSER = 2, LOGIN_USERLOCKEDOUT = 3, LOGIN_USERNOTAPPROVED = 4 }

    public enum UserCreateStatus { Success, UnexpectedError, DuplicateUserName, InvalidUserName, InvalidPassword, DuplicateEmail }

    public enum UserValidStatus { VALID, PASSWORDEXPIRED, PASSWORDEXPIRING, UPDATEPROFILE, UPDATEPASSWORD }
}

namespace DotNetNuke.Entities.Users
{
    public enum UserVisibilityMode { AllUsers, MembersOnly, AdminOnly }

    public class ProfileVisibility
    {
        public UserVisibilityMode VisibilityMode { get; set; }
    }

    public class UserMembership
    {
        public string Password { get; set; }
        public bool Approved { get; set; } = true;
        public bool LockedOut { get; set; }
        public bool UpdatePassword { get; set; }
    }

    public class UserProfile
    {
        public ProfilePropertyDefinitionCollection ProfileProperties { get; set; } = new ProfilePropertyDefinitionCollection();

        public string PreferredLocale
        {
            get => GetPropertyValue("PreferredLocale");
            set => SetProfileProperty("PreferredLocale", value);
        }

        public string GetPropertyValue(string propertyName) => ProfileProperties[propertyName]?.PropertyValue;

        public void SetProfileProperty(string propertyName, string propertyValue)
        {
            var property = ProfileProperties[propertyName];
            if (property == null)
                ProfileProperties.Add(property = new ProfilePropertyDefinition { PropertyName = propertyName });
            property.PropertyValue = propertyValue;
        }

        /// <summary>Adds the portal's property definitions the profile does not hold yet.</summary>
        public void InitialiseProfile(int portalId)
        {
            foreach (var definition in ProfileController.GetPropertyDefinitionsByPortal(portalId))
                if (ProfileProperties[definition.PropertyName] == null)
                    ProfileProperties.Add(definition.Clone());
        }
    }

    public class UserInfo : IUserInfo
    {
        public int UserID { get; set; } = -1;
        public int PortalID { get; set; } = -1;
        public string Username { get; set; }
        public string Email { get; set; }
        public string DisplayName { get; set; }
        public bool IsSuperUser { get; set; }
        public bool IsDeleted { get; set; }
        public Guid PasswordResetToken { get; set; }
        public string[] Roles { get; set; } = new string[0];
        public UserMembership Membership { get; set; } = new UserMembership();
        public UserProfile Profile { get; set; } = new UserProfile();

        /// <summary>
        /// A property of the user (or of its profile) as text, formatted when a format is given; not the membership data.
        /// </summary>
        public string GetProperty(string propertyName, string format, CultureInfo formatProvider, UserInfo accessingUser, Scope currentScope, ref bool propertyNotFound)
        {
            // accessingUser and currentScope are ignored in this stub, so any property that is
            // found is returned. DNN's UserInfo checks the scope and the accessing user before it
            // gives out a value.
            var property = typeof(UserInfo).GetProperty(propertyName ?? "", BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
            object value = property != null && (property.PropertyType.IsPrimitive || property.PropertyType == typeof(string) || property.PropertyType == typeof(DateTime))
                ? property.GetValue(this) : Profile.ProfileProperties[propertyName ?? ""]?.PropertyValue;
            propertyNotFound = value == null && property == null && Profile.ProfileProperties[propertyName ?? ""] == null;
            return !string.IsNullOrEmpty(format) && value is IFormattable formattable ? formattable.ToString(format, formatProvider) : Convert.ToString(value, formatProvider) ?? "";
        }

        /// <summary>Super users are in every role; everyone is in "All Users"; signed-in users in "Registered Users" only when given it.</summary>
        public bool IsInRole(string role)
        {
            if (IsSuperUser || string.Equals(role, "All Users", StringComparison.OrdinalIgnoreCase))
                return true;
            if (string.Equals(role, "Unauthenticated Users", StringComparison.OrdinalIgnoreCase))
                return UserID == -1;
            return Roles.Contains(role, StringComparer.OrdinalIgnoreCase);
        }
    }

    public interface IUserController
    {
        UserInfo GetCurrentUserInfo();
        UserInfo GetUser(int portalId, int userId);
    }

    public class UserController : ServiceLocator<IUserController, UserController>, IUserController
    {
        /// <summary>The request's user (set by the host or a login); anonymous (UserID -1) otherwise.</summary>
        public UserInfo GetCurrentUserInfo() => HttpContext.Current?.Items["UserInfo"] as UserInfo ?? new UserInfo();

        public UserInfo GetUser(int portalId, int userId) => GetUserById(portalId, userId);

        private static IEnumerable<UserInfo> OnPortal(int portalId) =>
            InMemorySite.Users.ToList().Where(u => portalId < 0 || u.PortalID == portalId || u.IsSuperUser);

        public static UserInfo GetUserById(int portalId, int userId) => OnPortal(portalId).FirstOrDefault(u => u.UserID == userId);

        public static UserInfo GetUserByName(int portalId, string username) =>
            OnPortal(portalId).FirstOrDefault(u => string.Equals(u.Username, username, StringComparison.OrdinalIgnoreCase));

        public static UserInfo GetUserByEmail(int portalId, string emailAddress) =>
            OnPortal(portalId).FirstOrDefault(u => string.Equals(u.Email, emailAddress, StringComparison.OrdinalIgnoreCase));

        public static ArrayList GetUsers(int portalId) => new ArrayList(OnPortal(portalId).Where(u => !u.IsDeleted && !u.IsSuperUser).ToList());

        public static ArrayList GetUsers(bool includeDeleted, bool superUsersOnly, int portalId) =>
            new ArrayList(OnPortal(portalId).Where(u => (includeDeleted || !u.IsDeleted) && (!superUsersOnly || u.IsSuperUser)).ToList());

        /// <summary>Users whose name starts with the filter, one page of them.</summary>
        public static ArrayList GetUsersByUserName(int portalId, string userNameToMatch, int pageIndex, int pageSize, ref int totalRecords) =>
            Page(OnPortal(portalId).Where(u => (u.Username ?? "").StartsWith(userNameToMatch ?? "", StringComparison.OrdinalIgnoreCase)), pageIndex, pageSize, ref totalRecords);

        public static ArrayList GetUsersByEmail(int portalId, string emailToMatch, int pageIndex, int pageSize, ref int totalRecords) =>
            Page(OnPortal(portalId).Where(u => (u.Email ?? "").StartsWith(emailToMatch ?? "", StringComparison.OrdinalIgnoreCase)), pageIndex, pageSize, ref totalRecords);

        private static ArrayList Page(IEnumerable<UserInfo> users, int pageIndex, int pageSize, ref int totalRecords)
        {
            var list = users.ToList();
            totalRecords = list.Count;
            return new ArrayList(list.Skip(pageIndex * pageSize).Take(pageSize).ToList());
        }

        /// <summary>
        /// Stores a new user on its portal with its membership password and the portal's registered role.
        /// User names are unique across the site; passwords need at least 7 characters.
        /// </summary>
        public static UserCreateStatus CreateUser(ref UserInfo user)
        {
            if (string.IsNullOrWhiteSpace(user.Username))
                return UserCreateStatus.InvalidUserName;
            // The minimum of 7 characters is fixed in this stub. In DNN the length and other
            // password rules come from the membership provider's configuration.
            if (string.IsNullOrEmpty(user.Membership.Password) || user.Membership.Password.Length < 7)
                return UserCreateStatus.InvalidPassword;
            lock (InMemorySite.Sync)
            {
                // Only the user name is checked here, so DuplicateEmail is never returned by this
                // stub. DNN can reject an address already in use when unique email addresses are
                // required.
                if (GetUserByName(-1, user.Username) != null)
                    return UserCreateStatus.DuplicateUserName;
                user.UserID = InMemorySite.NextId();
                var portal = PortalController.Instance.GetPortal(user.PortalID);
                if (portal != null && !user.IsSuperUser && !user.IsInRole(portal.RegisteredRoleName))
                    user.Roles = user.Roles.Concat(new[] { portal.RegisteredRoleName }).ToArray();
                InMemorySite.Passwords[user.UserID] = Hash(user.Membership.Password);
                InMemorySite.Users.Add(user);
            }
            return UserCreateStatus.Success;
        }

        public static string GetUserCreateStatus(UserCreateStatus userRegistrationStatus)
        {
            switch (userRegistrationStatus)
            {
                case UserCreateStatus.DuplicateUserName: return "A user already exists with the user name specified. Please choose another user name.";
                case UserCreateStatus.InvalidUserName: return "The user name specified is invalid.";
                case UserCreateStatus.InvalidPassword: return "The password specified is invalid. Passwords need at least 7 characters.";
                case UserCreateStatus.DuplicateEmail: return "A user already exists with the email address specified.";
                case UserCreateStatus.Success: return "";
                default: return "An unexpected error occurred while creating the user.";
            }
        }

        public static string GeneratePassword()
        {
            const string chars = "abcdefghijkmnopqrstuvwxyzABCDEFGHJKLMNPQRSTUVWXYZ23456789";
            var bytes = new byte[12];
            using (var rng = RandomNumberGenerator.Create())
                rng.GetBytes(bytes);
            return new string(bytes.Select(b => chars[b % chars.Length]).ToArray());
        }

        public static void UpdateUser(int portalId, UserInfo user)
        {
            lock (InMemorySite.Sync)
            {
                var index = InMemorySite.Users.FindIndex(u => u.UserID == user.UserID);
                if (index >= 0)
                    InMemorySite.Users[index] = user;
            }
        }

        public static void ChangeUsername(int userId, string newUsername)
        {
            lock (InMemorySite.Sync)
            {
                if (GetUserByName(-1, newUsername) != null)
                    throw new ArgumentException("The user name '" + newUsername + "' is taken.", nameof(newUsername));
                var user = GetUserById(-1, userId) ?? throw new ArgumentException("No user " + userId + ".", nameof(userId));
                user.Username = newUsername;
            }
        }

        /// <summary>Checks name and password: deleted, unapproved, locked out users and wrong passwords fail.</summary>
        public static UserInfo ValidateUser(int portalId, string username, string password, string verificationCode, string portalName, string ip, ref UserLoginStatus loginStatus)
        {
            loginStatus = UserLoginStatus.LOGIN_FAILURE;
            var user = GetUserByName(portalId, username);
            if (user == null || user.IsDeleted)
                return null;
            // A wrong password fails here without being counted, so this stub never locks a user
            // out by itself. DNN's membership provider counts failed attempts toward lockout.
            // verificationCode and ip are also ignored.
            if (!InMemorySite.Passwords.TryGetValue(user.UserID, out var hash) || hash != Hash(password ?? ""))
                return null;
            if (user.Membership.LockedOut)
            {
                loginStatus = UserLoginStatus.LOGIN_USERLOCKEDOUT;
                return null;
            }
            if (!user.Membership.Approved)
            {
                loginStatus = UserLoginStatus.LOGIN_USERNOTAPPROVED;
                return null;
            }
            loginStatus = user.IsSuperUser ? UserLoginStatus.LOGIN_SUPERUSER : UserLoginStatus.LOGIN_SUCCESS;
            return user;
        }

        /// <summary>
        /// This stub looks only at the UpdatePassword flag and never returns PASSWORDEXPIRED,
        /// PASSWORDEXPIRING or UPDATEPROFILE. DNN also checks password expiry and required profile
        /// properties, unless ignoreExpiring is set.
        /// </summary>
        public static UserValidStatus ValidateUser(UserInfo objUser, int portalId, bool ignoreExpiring) =>
            objUser.Membership.UpdatePassword ? UserValidStatus.UPDATEPASSWORD : UserValidStatus.VALID;

        /// <summary>Validates the user and, when valid, signs it in for the current request.</summary>
        public static UserInfo UserLogin(int portalId, string username, string password, string verificationCode, string portalName, string ip, ref UserLoginStatus loginStatus, bool createPersistentCookie)
        {
            var user = ValidateUser(portalId, username, password, verificationCode, portalName, ip, ref loginStatus);
            if (user != null)
                UserLogin(portalId, user, portalName, ip, createPersistentCookie);
            return user;
        }

        /// <summary>Signs the user in for the current request.</summary>
        public static void UserLogin(int portalId, UserInfo user, string portalName, string ip, bool createPersistentCookie)
        {
            if (user == null)
                throw new ArgumentNullException(nameof(user));
            // This stub only puts the user into the request's items, so the sign-in lasts for this
            // request alone and createPersistentCookie is ignored. DNN issues a forms
            // authentication cookie.
            if (HttpContext.Current != null)
                HttpContext.Current.Items["UserInfo"] = user;
        }

        /// <summary>Gives the stored user a new password reset token.</summary>
        public static bool ResetPasswordToken(UserInfo user, bool sendEmail)
        {
            var stored = user == null ? null : GetUserById(-1, user.UserID);
            if (stored == null)
                return false;
            // sendEmail is ignored and no expiry is set in this stub; DNN can email the reset link
            // and gives the token an expiry time.
            stored.PasswordResetToken = Guid.NewGuid();
            return true;
        }

        /// <summary>Marks the user deleted; the portal's administrator only when deleteAdmin is set.</summary>
        public static bool DeleteUser(ref UserInfo user, bool notify, bool deleteAdmin)
        {
            var userId = user.UserID;
            var stored = GetUserById(-1, userId);
            if (stored == null)
                return false;
            if (!deleteAdmin && PortalController.Instance.GetPortal(stored.PortalID)?.AdministratorId == userId)
                return false;
            stored.IsDeleted = true;
            user = stored;
            return true;
        }

        /// <summary>Removes the user for good.</summary>
        public static bool RemoveUser(UserInfo user)
        {
            lock (InMemorySite.Sync)
            {
                InMemorySite.Passwords.Remove(user.UserID);
                return InMemorySite.Users.RemoveAll(u => u.UserID == user.UserID) > 0;
            }
        }

        internal static string Hash(string password)
        {
            using (var sha = SHA256.Create())
                return Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(password)));
        }
    }
}

namespace DotNetNuke.Entities.Profile
{
    using DotNetNuke.Entities.Users;

    public class ProfilePropertyDefinition
    {
        public int PropertyDefinitionId { get; set; } = -1;
        public int PortalId { get; set; } = -1;
        public string PropertyName { get; set; }
        public string PropertyCategory { get; set; }
        public string PropertyValue { get; set; }
        public int DataType { get; set; }
        public int Length { get; set; }
        public bool Required { get; set; }
        public ProfileVisibility ProfileVisibility { get; set; } = new ProfileVisibility();

        public ProfilePropertyDefinition Clone() => (ProfilePropertyDefinition)MemberwiseClone();
    }

    public class ProfilePropertyDefinitionCollection : List<ProfilePropertyDefinition>
    {
        public ProfilePropertyDefinition this[string name] =>
            this.FirstOrDefault(p => string.Equals(p.PropertyName, name, StringComparison.OrdinalIgnoreCase));
    }

    public class ProfileController
    {
        public static ProfilePropertyDefinitionCollection GetPropertyDefinitionsByPortal(int portalId)
        {
            var definitions = new ProfilePropertyDefinitionCollection();
            definitions.AddRange(InMemorySite.ProfileDefinitions.ToList().Where(d => d.PortalId == portalId));
            return definitions;
        }

        public static ProfilePropertyDefinition GetPropertyDefinitionByName(int portalId, string name) =>
            GetPropertyDefinitionsByPortal(portalId)[name];

        /// <summary>Adds the definition to its portal; -1 when the portal already has one of that name.</summary>
        public static int AddPropertyDefinition(ProfilePropertyDefinition definition)
        {
            lock (InMemorySite.Sync)
            {
                if (GetPropertyDefinitionByName(definition.PortalId, definition.PropertyName) != null)
                    return -1;
                definition.PropertyDefinitionId = InMemorySite.NextId();
                InMemorySite.ProfileDefinitions.Add(definition);
                return definition.PropertyDefinitionId;
            }
        }

        /// <summary>Writes the property values onto the stored user's profile.</summary>
        public static void UpdateUserProfile(UserInfo user, ProfilePropertyDefinitionCollection profileProperties)
        {
            var stored = UserController.GetUserById(-1, user.UserID) ?? user;
            foreach (var property in profileProperties.ToList())
                stored.Profile.SetProfileProperty(property.PropertyName, property.PropertyValue);
        }
    }
}
