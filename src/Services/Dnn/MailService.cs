/*
 * Builds and sends DNN system emails, and sets up an SmtpClient's host, port, connection limits,
 * SSL and credentials. For sending, the message type picks localized subject and body resource
 * keys and a recipient, which DNN's Localization resolves before Mail sends the result. For SMTP
 * setup, the public Authenticate overload takes values either from portal or host settings or from
 * a connector credential entry. Both setup paths share the "host:port" parsing and GetAuthMode,
 * which can end setup before any username and password are applied. The settings path reads its
 * password from an encrypted setting, and the host setting can fall back to a plain value.
 */
using SelteRo.Common2.Services;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Users;
using DotNetNuke.Services.Localization;
using DotNetNuke.Services.Mail;
using DotNetNuke.Services.Tokens;
using PlantAnApp.Actions.Models;
using PlantAnApp.Connectors.Services;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Net.Mail;
using System.Security.Cryptography;
using System.Web;
using DotNetNuke.Common.Utilities;
using SelteRo.Common2.Services.Logging;

namespace SelteRo.Common2.Services.Dnn
{
    /// <summary>
    /// Holds no state besides the four injected services, so every call reads its settings afresh.
    /// </summary>
    public class MailService : IMailService
    {
        /// <summary>
        /// The MaxIdleTime and ConnectionLimit keys are also used as lookup names on connector
        /// entries; the other connector values use literal names.
        /// </summary>
        private const string SmtpUsernameKey = "SMTPUsername";
        private const string SmtpModeKey = "SMTPmode";
        private const string SmtpServerAddressKey = "SMTPServer";
        private const string SmtpConfigurationProblemLocalizationKey = "SMTPConfigurationProblem";
        private const string SmtpEnableSslKey = "SMTPEnableSSL";
        private const string SmtpAuthenticationModeKey = "SMTPAuthentication";
        private const string SmtpMaxIdleTimeKey = "SMTPMaxIdleTime";
        private const string SmtpConnectionLimitKey = "SMTPConnectionLimit";
        private const string SmtpPasswordKey = "SMTPPassword";
        /// <summary>
        /// The null! initializers only satisfy nullable analysis; the constructor overwrites each
        /// field without checking its argument.
        /// </summary>
        private readonly ILogger logger = null!;
        private readonly IGlobalsService globalsService = null!;
        private readonly IPortalService portalService = null!;
        private readonly IHostService hostService = null!;

        public MailService(ILogger logger, IGlobalsService globalsService, IPortalService portalService, IHostService hostService)
        {
            this.logger = logger;
            this.globalsService = globalsService;
            this.portalService = portalService;
            this.hostService = hostService;
        }

        /// <summary>
        /// Unlike the overload below, the choice of sender and template is left to DNN's
        /// Mail.SendMail.
        /// </summary>
        public void SendDnnMail(UserInfo toUserInfo, MessageType messageType, PortalSettings portalSettings)
        {
            DotNetNuke.Services.Mail.Mail.SendMail(toUserInfo, messageType, portalSettings);
        }

        /// <summary>
        /// The recipient and locale default to toUserInfo; for UserRegistrationAdmin the switch
        /// redirects both to the portal administrator. Example: with AdministratorId 1, the mail
        /// goes to user 1's Email in user 1's PreferredLocale, while toUserInfo still supplies the
        /// message tokens.
        /// </summary>
        public void SendDnnMail(UserInfo toUserInfo, string fromEmail, MessageType msgType, PortalSettings settings)
        {
            int administratorId = toUserInfo.UserID;
            string locale = toUserInfo.Profile.PreferredLocale;

            string subject, body;
            // Stays null unless a verified registration is sent inside a web request; it is passed
            // as the custom argument list to both GetSystemMessage calls.
            ArrayList bodyList = null;

            switch (msgType)
            {
                case MessageType.UserRegistrationAdmin:

                    subject = "EMAIL_USER_REGISTRATION_ADMINISTRATOR_SUBJECT";
                    body = "EMAIL_USER_REGISTRATION_ADMINISTRATOR_BODY";
                    administratorId = settings.AdministratorId;
                    locale = UserController.GetUserById(settings.PortalId, settings.AdministratorId)
                        .Profile.PreferredLocale;

                    break;

                case MessageType.UserRegistrationPrivate:

                    subject = "EMAIL_USER_REGISTRATION_PRIVATE_SUBJECT";
                    body = "EMAIL_USER_REGISTRATION_PRIVATE_BODY";

                    break;

                case MessageType.UserRegistrationPublic:

                    subject = "EMAIL_USER_REGISTRATION_PUBLIC_SUBJECT";
                    body = "EMAIL_USER_REGISTRATION_PUBLIC_BODY";

                    break;

                case MessageType.UserRegistrationVerified:

                    subject = "EMAIL_USER_REGISTRATION_VERIFIED_SUBJECT";
                    body = "EMAIL_USER_REGISTRATION_VERIFIED_BODY";

                    // Needed only for the ref parameter of GetProperty and not read afterwards.
                    var propertyNotFound = false;
                    // Outside a web request bodyList stays null, so the message is built without
                    // the username and verification code arguments.
                    if (HttpContext.Current != null)
                    {
                        // The username is URL-encoded and then HTML-encoded, while the
                        // verification code is only URL-encoded.
                        bodyList = new ArrayList
                        {
                            HttpUtility.HtmlEncode(HttpUtility.UrlEncode(toUserInfo.Username)),
                            HttpUtility.UrlEncode(toUserInfo.GetProperty("verificationcode",
                                string.Empty, null, toUserInfo, Scope.SystemMessages, ref propertyNotFound))
                        };
                    }

                    break;

                case MessageType.PasswordReminder:

                    subject = "EMAIL_PASSWORD_REMINDER_SUBJECT";
                    body = "EMAIL_PASSWORD_REMINDER_BODY";

                    break;

                case MessageType.ProfileUpdated:

                    subject = "EMAIL_PROFILE_UPDATED_SUBJECT";
                    body = "EMAIL_PROFILE_UPDATED_BODY";

                    break;

                case MessageType.PasswordUpdated:

                    subject = "EMAIL_PASSWORD_UPDATED_SUBJECT";
                    body = "EMAIL_PASSWORD_UPDATED_BODY";

                    break;

                case MessageType.PasswordReminderUserIsNotApproved:

                    subject = "EMAIL_PASSWORD_REMINDER_USER_ISNOT_APPROVED_SUBJECT";
                    body = "EMAIL_PASSWORD_REMINDER_USER_ISNOT_APPROVED_BODY";

                    break;

                case MessageType.UserAuthorized:

                    subject = "EMAIL_USER_AUTHORIZED_SUBJECT";
                    body = "EMAIL_USER_AUTHORIZED_BODY";

                    break;

                // Every MessageType not listed above falls back to the own-password-updated
                // resource keys.
                default:

                    subject = "EMAIL_USER_UPDATED_OWN_PASSWORD_SUBJECT";
                    body = "EMAIL_USER_UPDATED_OWN_PASSWORD_BODY";

                    break;
            }

            // Subject and body get the same locale, user and bodyList, so both see identical token
            // values.
            subject = Localization.GetSystemMessage(locale, settings, subject, toUserInfo, Localization.GlobalResourceFile, bodyList, "", settings.AdministratorId);
            body = Localization.GetSystemMessage(locale, settings, body, toUserInfo, Localization.GlobalResourceFile, bodyList, "", settings.AdministratorId);

            // The recipient address is looked up again by id, either toUserInfo's own id or the
            // administrator's. fromEmail is passed through unchanged.
            DotNetNuke.Services.Mail.Mail.SendEmail(fromEmail, UserController.GetUserById(settings.PortalId, administratorId).Email, subject, body);
        }

        /// <summary>
        /// A null credential, or an entry titled "Default SMTP" in any letter case, uses portal or
        /// host settings. Any other entry is configured only from its own values.
        /// </summary>
        public void Authenticate(SmtpClient smtpClient, int? portalId, ActionCredentials? smtpCreds)
        {

            if (smtpClient == null)
            {
                throw new ArgumentNullException(nameof(smtpClient));
            }

            if (smtpCreds == null || string.Equals(smtpCreds.Entry.Title, "Default SMTP", StringComparison.InvariantCultureIgnoreCase)) {

                Authenticate(smtpClient, portalId);

                return;

            }
            else {
                AuthenticateWithSMTPCredentials(smtpClient, smtpCreds);
            }

        }

        /// <summary>
        /// Portal settings win only when portalId is set and not -1, the dictionary exists,
        /// SMTPmode equals "P" ignoring case, and SMTPServer is not blank. Example: portal 3 with
        /// mode "p" and server "mail:587" uses portal values, but mode "h" switches to the host
        /// dictionary.
        /// </summary>
        public void Authenticate(SmtpClient smtpClient, int? portalId)
        {
            var settings = portalId.HasValue ? this.portalService.GetPortalSettingsDictionary(portalId.Value) : null;

            var useHostSettings = portalId == -1 || settings == null || !GetOrDefault(settings, SmtpModeKey, "").Equals("P", StringComparison.OrdinalIgnoreCase) || GetOrDefault(settings, SmtpServerAddressKey, "").Trim().Length == 0;
            var settingValues = useHostSettings ? this.hostService.GetSettingsDictionary() : settings;

            if (settingValues == null)
            {
                throw new ArgumentNullException(nameof(settings));
            }

            var SMTPServer = this.GetOrDefault(settingValues, SmtpServerAddressKey, "");
            if (string.IsNullOrEmpty(SMTPServer))
            {
                throw new Exception(Localization.GetString(SmtpConfigurationProblemLocalizationKey));
            }

            this.logger.Debug(() => "Obtained SMTP Server address: " + SMTPServer);

            // "mail:587" gives Host "mail" and Port 587, while "mail" alone gives Port 25. A
            // non-numeric port makes Convert.ToInt32 throw.
            var split = SMTPServer.Split(':');
            if (split.Length > 0)
            {
                smtpClient.Host = split[0];
                smtpClient.Port = split.Length > 1 ? Convert.ToInt32(split[1]) : 25;
            }

            // These two values come from host settings even when portal settings were chosen, with
            // defaults of 2 and 1.
            smtpClient.ServicePoint.MaxIdleTime = this.hostService.GetInteger(SmtpMaxIdleTimeKey, 2);
            this.logger.Debug(() => $"Obtained SMTP Max Idle Time: {smtpClient.ServicePoint.MaxIdleTime}");

            smtpClient.ServicePoint.ConnectionLimit = this.hostService.GetInteger(SmtpConnectionLimitKey, 1);
            this.logger.Debug(() => $"Obtained SMTP Connection Limit: {smtpClient.ServicePoint.ConnectionLimit}");

            // SSL is turned on only for an exact, case-sensitive "Y"; a missing setting or any
            // other value leaves it off.
            string sslEnabledSetting = GetOrDefault(settingValues, SmtpEnableSslKey, "");
            smtpClient.EnableSsl = GetOrDefault(settingValues, SmtpEnableSslKey, "") == "Y";
            this.logger.Debug(() => "Obtained SMTP Enable SSL: " + sslEnabledSetting);

            string SMTPAuthentication = GetOrDefault(settingValues, SmtpAuthenticationModeKey, "");
            this.logger.Debug(() => "Obtained SMTP Authentication: " + SMTPAuthentication + " ('' and '0' are anonymous, '2' is NTLM, otherwise we use basic authentication)");
            // A true result means authentication is already settled ("0" or "2"), so no username
            // or password is applied.
            if (this.GetAuthMode(smtpClient, SMTPAuthentication))
            {
                return;
            }

            // The password comes from the portal's encrypted setting when portal settings were
            // chosen, otherwise from the host. Portal settings imply a non-null portalId, so the
            // -1 fallback only reaches the host branch, which ignores it.
            var username = this.GetOrDefault(settingValues, SmtpUsernameKey, "");
            string password = GetSmtpPassword(!useHostSettings, portalId ?? -1);
            if (string.IsNullOrEmpty(password))
            {
                this.logger.Debug(() => "Obtained empty SMTP Password.");
            }

            // Credentials are set only when both values are present; otherwise the client's
            // existing credential settings are left as they were.
            if (!string.IsNullOrEmpty(username) && !string.IsNullOrEmpty(password))
            {
                smtpClient.UseDefaultCredentials = false;
                smtpClient.Credentials = new NetworkCredential(username, password);
            }
        }

        /// <summary>
        /// Mirrors the settings path, but every value comes from the connector entry and a missing
        /// server address throws the same localized configuration error.
        /// </summary>
        private void AuthenticateWithSMTPCredentials(SmtpClient smtpClient, ActionCredentials smtpCreds) {

            var SMTPServer = ConnectorDataValueAccess.GetValue(smtpCreds.Entry, "SMTP", false);

            if (string.IsNullOrEmpty(SMTPServer))
            {
                throw new Exception(Localization.GetString(SmtpConfigurationProblemLocalizationKey));
            }

            this.logger.Debug(() => "Obtained SMTP Server address: " + SMTPServer);

            var split = SMTPServer.Split(':');
            if (split.Length > 0)
            {
                smtpClient.Host = split[0];
                smtpClient.Port = split.Length > 1 ? Convert.ToInt32(split[1]) : 25;
            }

            smtpClient.ServicePoint.MaxIdleTime = ConnectorDataValueAccess.GetValue(smtpCreds.Entry, SmtpMaxIdleTimeKey, 2, false);
            this.logger.Debug(() => $"Obtained SMTP Max Idle Time: {smtpClient.ServicePoint.MaxIdleTime}");

            smtpClient.ServicePoint.ConnectionLimit = ConnectorDataValueAccess.GetValue(smtpCreds.Entry, SmtpConnectionLimitKey, 1, false);
            this.logger.Debug(() => $"Obtained SMTP Connection Limit: {smtpClient.ServicePoint.ConnectionLimit}");

            // Here SSL is read as a boolean with a default of false, unlike the "Y" string check
            // in the settings path.
            bool sslEnabledSetting = ConnectorDataValueAccess.GetValue(smtpCreds.Entry, "EnableSSL", false, false);
            smtpClient.EnableSsl = sslEnabledSetting;
            this.logger.Debug(() => $"Obtained SMTP Enable SSL: {sslEnabledSetting}");

            string SMTPAuthentication = ConnectorDataValueAccess.GetValue(smtpCreds.Entry, "SMTPAuthMode", "", false);
            this.logger.Debug(() => "Obtained SMTP Authentication: " + SMTPAuthentication + " ('' and '0' are anonymous, '2' is NTLM, otherwise we use basic authentication)");
            if (this.GetAuthMode(smtpClient, SMTPAuthentication))
            {
                return;
            }

            var username = ConnectorDataValueAccess.GetValue(smtpCreds.Entry, "Username", false);
            var password = ConnectorDataValueAccess.GetValue(smtpCreds.Entry, "Password", false);

            if (string.IsNullOrEmpty(password))
            {
                this.logger.Debug(() => "Obtained empty SMTP Password.");
            }

            if (!string.IsNullOrEmpty(username) && !string.IsNullOrEmpty(password))
            {
                smtpClient.UseDefaultCredentials = false;
                smtpClient.Credentials = new NetworkCredential(username, password);
            }
        }

        /// <summary>
        /// Returns true when the caller should stop. "0" leaves the client as it is, and "2"
        /// switches it to default credentials. An empty value or any other value returns false, so
        /// username and password are tried. Example: "1" returns false and basic credentials
        /// follow.
        /// </summary>
        private bool GetAuthMode(SmtpClient client, string authMode)
        {
            switch (authMode)
            {
                case "":
                    return false;
                case "0":
                    //anonymous
                    return true;
                case "2":
                    //NTLM
                    client.UseDefaultCredentials = true;
                    return true;
                default:
                    return false;
            }
        }

        public bool IsHtml(string content)
        {
            return this.globalsService.IsHtml(content);
        }

        /// <summary>
        /// Formats the HTML as text, then removes inline styles, then strips the remaining tags, in
        /// that order.
        /// </summary>
        public string ConvertToText(string htmlContent)
        {
            return DotNetNuke.Common.Utilities.HtmlUtils.StripTags(HtmlUtils.RemoveInlineStyle(HtmlUtils.FormatText(htmlContent, true)), true);
        }

        /// <summary>
        /// The portal branch has no fallback. On the host branch, a CryptographicException leads to
        /// reading the raw value: if it is non-empty it is saved again encrypted and returned,
        /// otherwise the error is logged and rethrown. Example: a host value stored as plain "abc"
        /// fails to decrypt, "abc" is returned, and later calls decrypt the re-saved value.
        /// </summary>
        private string GetSmtpPassword(bool usePortalSettings, int portalId)
        {
            if (usePortalSettings)
            {
                return portalService.GetDnnEncryptedString(SmtpPasswordKey, portalId, this.GetDecryptionKey());
            }
            try
            {
                return hostService.GetEncryptedString(SmtpPasswordKey, this.GetDecryptionKey());
            }
            catch (CryptographicException ex)
            {
                // get the raw value (in case it was stored as unencrypted)
                var plainValue = hostService.GetString(SmtpPasswordKey);
                if (!string.IsNullOrEmpty(plainValue))
                {
                    // if that works, re-save as encrypted
                    this.hostService.UpdateEncryptedString(SmtpPasswordKey, plainValue, this.GetDecryptionKey());
                    return plainValue;
                }

                this.logger.Error("Error ocurred trying to obtain SMTP password.", ex);
                throw;
            }
        }

        /// <summary>
        /// The same configured key is used for decrypting and for re-encrypting, so values saved by
        /// the fallback can be read back on later calls.
        /// </summary>
        private string GetDecryptionKey()
        {
            return DotNetNuke.Common.Utilities.Config.GetDecryptionkey();
        }

        /// <summary>
        /// A null dictionary or a missing key yields the default; a present key returns its stored
        /// value even when it is empty.
        /// </summary>
        private string GetOrDefault(IDictionary<string, string> settings, string key, string defaultValue)
        {
            if (settings == null || !settings.ContainsKey(key))
            {
                return defaultValue;
            }
            return settings[key];
        }
    }
}
