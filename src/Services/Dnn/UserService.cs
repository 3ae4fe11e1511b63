/*
 * Wraps DNN's UserController and ProfileController: logging in with or without a password, finding
 * users by id, name or email, creating, updating and deleting them, building password-reset links
 * and resolving the client IP. Overloads that take no portal get the current one from
 * IPortalService and delegate to the overloads that take portal settings. CurrentUserIp is worked
 * out once per request, cached in HttpContext.Items under UserIp, and passed to the login and
 * validation calls. CreateUser uses reflection to make the request's Params writable, so it can
 * lift a State value out and later put it back.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using SelteRo.Common.Extensions;
using SelteRo.Common2.Services.Asp;
using DotNetNuke.Abstractions.Portals;
using DotNetNuke.Abstractions.Users;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Profile;
using DotNetNuke.Entities.Tabs;
using DotNetNuke.Entities.Users;
using DotNetNuke.Framework;
using DotNetNuke.Security.Membership;
using PlantAnApp.Lib.Helpers.Parsing;
using UriUtil = SelteRo.Common.UriUtil;

namespace SelteRo.Common2.Services.Dnn
{
    public class UserService : UserController, IUserService
    {
		private readonly IPortalService portalService;

		public UserService(IPortalService portalService)
		{
			this.portalService = portalService;
		}

		public string CurrentUserIp
		{
			get
			{
				// http://stackoverflow.com/questions/735350/how-to-get-a-users-client-ip-address-in-asp-net
				if (HttpContext.Current == null)
				{
					return "";
				}
				var items = HttpContext.Current.Items;
				var request = HttpContext.Current.Request;

				if (items["UserIp"] != null)
				{
					return items["UserIp"].ToString();
				}
				// Any client can send a forwarded-for header: it is read only from a proxy on this
				// machine, which adds the address it was reached from as the last entry.
				var ipAddress = request.IsLocal ? request.ServerVariables["HTTP_X_FORWARDED_FOR"] : null;
				if (string.IsNullOrEmpty(ipAddress))
				{
					ipAddress = request.ServerVariables["REMOTE_ADDR"];
				}
				else
				{
					ipAddress = ipAddress.Split(',').Last().Trim();
				}
				// Remove port
				if (string.IsNullOrEmpty(ipAddress))
				{
					return "";
				}
				// Only an IPv4 address with a port has a single colon; an IPv6 address is kept whole.
				if (ipAddress.IndexOf(':') != -1 && ipAddress.IndexOf(':') == ipAddress.LastIndexOf(':'))
				{
					ipAddress = ipAddress.Substring(0, ipAddress.IndexOf(':'));
				}
				// The IPv6 loopback address, or an address that leaves nothing before the port.
				if (string.IsNullOrEmpty(ipAddress) || ipAddress == "::1")
				{
					ipAddress = "127.0.0.1";
				}
				// Later reads in the same request return this cached value without parsing again.
				HttpContext.Current.Items["UserIp"] = ipAddress;
				return ipAddress;
			}
		}

	    /// <summary>
	    /// The status starts as failure, so callers see failure unless UserLogin sets another one;
	    /// an empty verification code is passed and the cookie is made persistent.
	    /// </summary>
	    public UserInfo Login(string username, string password, ref UserLoginStatus loginStatus)
		{
			loginStatus = UserLoginStatus.LOGIN_FAILURE;
			var portal = portalService.GetCurrentSettings();
			return UserController.UserLogin(portal.PortalId, username, password, "", portal.PortalName, CurrentUserIp, ref loginStatus, true);
		}

		public UserInfo LoginWithoutPassword(string username, string userIp, bool createPersistentCookie)
		{
			IPortalSettings portal = portalService.GetCurrentSettings();
			return LoginWithoutPassword(portal, username, userIp, createPersistentCookie);
		}

		public void LoginWithoutPassword(UserInfo user, string userIp, bool createPersistentCookie)
		{
			IPortalSettings portal = portalService.GetCurrentSettings();
			LoginWithoutPassword(portal, user, userIp, createPersistentCookie);
		}

		/// <summary>
		/// The user found by name is logged in and returned; no password is checked anywhere on
		/// this path.
		/// </summary>
		public UserInfo LoginWithoutPassword(IPortalSettings portalSettings, string username, string userIp, bool createPersistentCookie)
		{
			var userInfo = UserController.GetUserByName(portalSettings.PortalId, username);

			LoginWithoutPassword(portalSettings, userInfo, userIp, createPersistentCookie);

			return userInfo;
		}

		public void LoginWithoutPassword(IPortalSettings portalSettings, IUserInfo user, string userIp, bool createPersistentCookie)
		{
			UserController.UserLogin(
				portalSettings.PortalId,
				user as UserInfo,
				portalSettings.PortalName,
				userIp,
				createPersistentCookie
			);
		}

		public System.Collections.Generic.IEnumerable<IUserInfo> GetUsers(int portalId)
		{
			return UserController.GetUsers(portalId).Cast<IUserInfo>();
		}

		/// <summary>
		/// An identifier that parses as an integer is treated only as a user id, even when no user
		/// has it. Otherwise the username is matched case-sensitively, then the email
		/// case-insensitively, by scanning all of the portal's users in memory. Example: "42" never
		/// matches a user named 42.
		/// </summary>
		public UserInfo GetUser(int portalId, string identifier)
		{
			UserInfo user = null;

			// Search by user id
			if (
				int.TryParse(identifier, out var userId)
			) {
				return ServiceLocator<IUserController, UserController>.Instance.GetUser(portalId, userId);
			}
			else
			{
				var users = GetUsers(portalId).Cast<UserInfo>();

				if (
					(
						user = users.FirstOrDefault(u => u.Username.Equals(identifier))
					) != null
				) {
					return user;
				} else if (
					(
						user = users.FirstOrDefault(u => u.Email.Equals(identifier, StringComparison.InvariantCultureIgnoreCase))
					) != null
				) {
					return user;
				}
			}

			return null;
		}

		public UserCreateStatus CreateUser(ref UserInfo user, bool registerWithEmail = false)
		{
			// Detach the state from the query string, since register wants to first validate password
			var stateValue = "";
			if (registerWithEmail && HttpContext.Current != null && HttpContext.Current.Request.Params["State"] != null)
			{
				stateValue = RemoveTheStateFromQueryString();
			}

			// This will change the user's password if it is not of the requested complexity
			var createStatus = UserCreateStatus.UnexpectedError;
			try
			{
				createStatus = UserController.CreateUser(ref user);

			} catch (InvalidOperationException e)
			{
				// This is an ugly DNN bug, where they use a principal that is null because we're on BACKEND side.
				if (e.InnerException is NullReferenceException)
				{
					if (UserWasCreated(createStatus, user))
					{
						// We're good.
					} else
					{
						throw;
					}
				} else
				{
					throw;
				}
			}

			if (!UserWasCreated(createStatus, user))
			{
				// A returned status is therefore either Success or UnexpectedError for a user
				// found afterwards; any other outcome becomes a ValidationException carrying DNN's
				// message.
				throw new SelteRo.Common.ValidationException(UserController.GetUserCreateStatus(createStatus), null, null);
			}

			// Attach back the state to the query string
			if (stateValue != "" && HttpContext.Current != null)
			{
				AddTheStateToQueryString(stateValue);
			}

			return createStatus;
		}

		/// <summary>
		/// Success counts as created. UnexpectedError also counts when a by-username lookup with a
		/// page size of 1 finds any user, which covers a creation that threw after saving.
		/// </summary>
		private static bool UserWasCreated(UserCreateStatus createStatus, UserInfo user)
		{
			var totalRecords = 0;
			return (
				createStatus == UserCreateStatus.Success ||
				(createStatus == UserCreateStatus.UnexpectedError
				&&  UserController.GetUsersByUserName(-1, user.Username, 0, 1, ref totalRecords).Count > 0)
			);
		}

		private static void AddTheStateToQueryString(string stateValue)
		{
			// Params is still writable here, left that way by RemoveTheStateFromQueryString; it is
			// set back to read-only only after the value is restored.
			HttpContext.Current.Request.Params["State"] = stateValue;

			typeof(System.Collections.Specialized.NameValueCollection)
				.GetProperty("IsReadOnly", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
				.SetValue(HttpContext.Current.Request.Params, true, null);
		}

		private static string RemoveTheStateFromQueryString()
		{
			// Params is normally read-only, so the non-public IsReadOnly flag of
			// NameValueCollection is cleared by reflection before State can be removed.
			typeof(System.Collections.Specialized.NameValueCollection)
				.GetProperty("IsReadOnly", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
				.SetValue(HttpContext.Current.Request.Params, false, null);
			var stateValue = HttpContext.Current.Request.Params["State"];
			HttpContext.Current.Request.Params.Remove("State");

			return stateValue;
		}

		public string GeneratePassword()
		{
			return UserController.GeneratePassword();
		}

		public void UpdateUser(int portalId, UserInfo user)
		{
			UserController.UpdateUser(portalId, user);
		}

	    public void UpdateUserProfile(UserInfo user)
	    {
		    ProfileController.UpdateUserProfile(user, user.Profile.ProfileProperties);
	    }

		public void ChangeUsername(int userId, string newUsername)
		{
			UserController.ChangeUsername(userId, newUsername);
		}

		public void InitializeProfile(UserProfile userProfile, int portalId)
		{
			userProfile.InitialiseProfile(portalId);
		}

		public UserInfo GetUserByName(int portalId, string username)
		{
			return UserController.GetUserByName(portalId, username);
		}

		public UserInfo GetUserByEmail(int portalId, string email)
		{
			return UserController.GetUserByEmail(portalId, email);
		}

		/// <summary>
		/// Tries three lookups in order: the first email match out of up to 100 fetched, then the
		/// exact username with a positive UserID, then a numeric user id. A numeric token returns
		/// the id lookup's result directly, even when it is null. Any other miss on a specific
		/// portal repeats the whole search once with -1.
		/// </summary>
		public UserInfo FindOnPortal(string searchToken, int portalId) {
			// Search by token
			if (RegexUtil.IsEmail(searchToken)) {
				int records = 0;
				var usersByEmail = UserController.GetUsersByEmail(portalId, searchToken, 0, 100, ref records);
				if (usersByEmail.Count > 0) {
					return usersByEmail[0] as UserInfo;
				}
			}

			var user = UserController.GetUserByName(portalId, searchToken);
			if (user != null && user.UserID > 0) {
				return user;
			}


			if (int.TryParse(searchToken, out var userId)) {
				return UserController.GetUserById(portalId, userId);
			}

			if (portalId != -1) {
				return FindOnPortal(searchToken, -1);
			}

			return null;
		}

	    public UserInfo FindOnAllPortals(string searchToken)
	    {
		    // Portals are tried in the order GetPortals returns them, and the first hit wins;
		    // because FindOnPortal retries with -1, a miss on the first portal already includes
		    // that search.
		    foreach (var portalId in ServiceLocator<IPortalController, PortalController>.Instance.GetPortals().Cast<IPortalInfo>().Select(x => x.PortalId)) {
			    var user = FindOnPortal(searchToken, portalId);
			    if (user != null) {
				    return user;
			    }
		    }

		    return null;
	    }

	    public bool ValidateUser(IPortalSettings portalSettings, string username, string password)
		{
			var loginStatus = UserLoginStatus.LOGIN_FAILURE;
			UserController.ValidateUser(portalSettings.PortalId, username, password, null, portalSettings.PortalName, CurrentUserIp,
				ref loginStatus);

			// Superuser logins count as valid along with ordinary successes; every other status
			// gives false.
			return loginStatus == UserLoginStatus.LOGIN_SUCCESS || loginStatus == UserLoginStatus.LOGIN_SUPERUSER;
		}

		public UserValidStatus ValidateUser(UserInfo userInfo, int portalId, bool ignoreExpiring)
		{
			return UserController.ValidateUser(userInfo, portalId, ignoreExpiring);
		}

		/// <summary>
		/// Patterns for reset-link forms written with DNN tokens; resetUriRegex joins them into one
		/// alternation that is compiled once.
		/// </summary>
		static readonly string[] ResetUriPatterns =
		{
			@"(\[Portal:PASSWORDREMINDERURL\]\?ctl=PasswordReset.*resetToken=\[Membership:PasswordResetToken\])",
			"(http:\\/\\/\\[Portal:URL\\]\\/default\\.aspx\\?ctl=PasswordReset&resetToken=\\[Membership:PasswordResetToken\\])",
			@"(\[Portal:FULLURL\]\/default\.aspx\?ctl=PasswordReset&resetToken=\[Membership:PasswordResetToken\])"
		};

		static readonly Regex resetUriRegex = new Regex(
			 string.Join("|", ResetUriPatterns),
			 RegexOptions.Compiled
		);

		/// <summary>
		/// Every match of the built-in patterns is replaced by the absolute reset URI, and then
		/// every match of the caller's extra patterns, joined with "|". The extra patterns are used
		/// as regexes, not escaped. Example:
		/// "[Portal:FULLURL]/default.aspx?ctl=PasswordReset&amp;resetToken=[Membership:PasswordResetToken]"
		/// is replaced as a whole.
		/// </summary>
		public string PatchResetPasswordEmailTemplate(string template, Uri resetUri, params string[] additionalTokenRegexes)
		{
			// Patch absolute urls
			template = resetUriRegex.Replace(template, resetUri.AbsoluteUri);

			if (additionalTokenRegexes == null || additionalTokenRegexes.Length == 0)
			{
				return template;
			}

			return Regex.Replace(template, string.Join("|", additionalTokenRegexes), resetUri.AbsoluteUri);
		}

		public Uri GeneratePasswordResetUri(UserInfo user, TabInfo resetPasswordTab, PortalSettings portal)
		{
			return GeneratePasswordResetUri(user as IUserInfo, resetPasswordTab, portal);
		}

		public Uri GeneratePasswordResetUri(IUserInfo user, TabInfo resetPasswordTab, IPortalSettings portal)
		{
			var builder = new UriBuilder(GetAbsoluteFullUri(resetPasswordTab, portal));
			var parameters = System.Web.HttpUtility.ParseQueryString(builder.Query);

			if (!UserController.ResetPasswordToken(user as UserInfo, false))
			{
				throw new Exception("Failed to reset the password token.");
			}

			// Requery
			user = UserController.GetUserById(portal.PortalId, user.UserID);
			// resetToken and userId are added to any query the tab URL already has, and a
			// parameter with the same name is overwritten.
			parameters["resetToken"] = user.PasswordResetToken.ToString();
			parameters["userId"] = user.UserID.ToString();

			builder.Query = parameters.ToString();
			return builder.Uri;
		}

		private Uri GetAbsoluteFullUri(TabInfo tabInfo, IPortalSettings portalSettings)
		{
			var fullUrl = tabInfo.FullUrl;
			if (UriUtil.IsAbsoluteUrl(fullUrl))
			{
				return new Uri(fullUrl);
			}

			// Try to get the portalalias current culture ...
			var cultureCode = portalSettings.GetPortalAlias()?.CultureCode;
			if (string.IsNullOrWhiteSpace(cultureCode))
			{
				cultureCode = portalSettings.CultureCode ?? "";
			}

			// Remove the culture that might be part of the alias and is not part of the page Url.
			var aliasHttp = portalSettings.GetPortalAlias()?.HttpAlias ?? "";
			if (cultureCode != "")
				aliasHttp = Regex.Replace(aliasHttp, Regex.Escape("/" + cultureCode), "", RegexOptions.IgnoreCase);


			fullUrl = "http" + (tabInfo.IsSecure ? "s" : "") + "://" + aliasHttp.TrimEnd('/') + "/" + fullUrl.TrimStart('/');
			return new Uri(fullUrl);
		}

		public bool SoftDeleteUser(UserInfo user, bool notify, bool deleteAdmin)
		{
			return UserController.DeleteUser(ref user, notify, deleteAdmin);
		}

		public bool HardDeleteUser(UserInfo user)
		{
			// Removal is refused unless IsDeleted is already set, so SoftDeleteUser has to come
			// first.
			if (!user.IsDeleted)
			{
				throw new Exception("You cannot hard delete an active user. Please soft delete first.");
			}

			return UserController.RemoveUser(user);
		}

        /// <summary>
        /// Adds the profile property only when the portal has none with that name, so repeated
        /// calls add nothing more. An existing definition is left as it is, even if its category or
        /// length differ.
        /// </summary>
        public void CreateStringProperty(int portalId, string name, string category = "Preferences", int length = 1024)
        {
	        var propertyDefinition = ProfileController.GetPropertyDefinitionByName(portalId, name);
	        if (propertyDefinition == null)
	        {
		        var pi = new ProfilePropertyDefinition
		        {
			        PortalId = portalId,
			        PropertyName = name,
			        PropertyCategory = category,
			        DataType = 349,
			        Length = length,
			        ProfileVisibility = new ProfileVisibility
			        {
				        VisibilityMode = UserVisibilityMode.AdminOnly
			        },
			        Required = false
		        };

		        ProfileController.AddPropertyDefinition(pi);
	        }
        }

		public System.Collections.Generic.List<UserInfo> GetSuperUsers(bool includeDeleted)
		{
			return UserController.GetUsers(includeDeleted, true, -1).Cast<UserInfo>().ToList();
		}
	}
}
