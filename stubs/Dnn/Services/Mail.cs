// Stand-in for DNN's DotNetNuke.Services.Mail: system messages and plain mail, written as .eml files into the site's pickup folder (App_Data/Mail) since no SMTP server runs here.
using System;
using System.IO;
using System.Net.Mail;
using DotNetNuke.Common;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Controllers;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Users;

namespace DotNetNuke.Services.Mail
{
    public enum MessageType
    {
        PasswordReminder, ProfileUpdated, UserRegistrationAdmin, UserRegistrationPrivate, UserRegistrationPublic, UserRegistrationVerified,
        PasswordUpdated, PasswordReminderUserIsNotApproved, UserAuthorized
    }

    public class Mail
    {
        /// <summary>The folder the messages are written to.</summary>
        public static string PickupDirectory => Path.Combine(Globals.ApplicationMapPath, "App_Data", "Mail");

        /// <summary>Sends the system message of the type to the user (to the portal's administrator for an admin registration notice).</summary>
        public static string SendMail(UserInfo user, MessageType msgType, PortalSettings settings)
        {
            var recipient = msgType == MessageType.UserRegistrationAdmin ? UserController.GetUserById(settings.PortalId, settings.AdministratorId) : user;
            var name = "EMAIL_" + MessageName(msgType);
            var locale = recipient.Profile.PreferredLocale;
            var subject = Localization.Localization.GetSystemMessage(locale, settings, name + "_SUBJECT", user, Localization.Localization.GlobalResourceFile, null, "", settings.AdministratorId);
            var body = Localization.Localization.GetSystemMessage(locale, settings, name + "_BODY", user, Localization.Localization.GlobalResourceFile, null, "", settings.AdministratorId);
            return SendEmail(null, recipient.Email, subject, body);
        }

        private static string MessageName(MessageType msgType)
        {
            switch (msgType)
            {
                case MessageType.UserRegistrationAdmin: return "USER_REGISTRATION_ADMINISTRATOR";
                case MessageType.UserRegistrationPrivate: return "USER_REGISTRATION_PRIVATE";
                case MessageType.UserRegistrationPublic: return "USER_REGISTRATION_PUBLIC";
                case MessageType.UserRegistrationVerified: return "USER_REGISTRATION_VERIFIED";
                case MessageType.PasswordReminder: return "PASSWORD_REMINDER";
                case MessageType.ProfileUpdated: return "PROFILE_UPDATED";
                case MessageType.PasswordUpdated: return "PASSWORD_UPDATED";
                case MessageType.PasswordReminderUserIsNotApproved: return "PASSWORD_REMINDER_USER_ISNOT_APPROVED";
                case MessageType.UserAuthorized: return "USER_AUTHORIZED";
                default: return "USER_UPDATED_OWN_PASSWORD";
            }
        }

        /// <summary>
        /// Writes the mail (from the host's address when no sender is given; HTML when the body is) into the pickup folder.
        /// Returns "" when it was written, else why not.
        /// </summary>
        public static string SendEmail(string fromAddress, string toAddress, string subject, string body)
        {
            try
            {
                var from = string.IsNullOrEmpty(fromAddress) ? new HostSettingsService().GetString("HostEmail") : fromAddress;
                Directory.CreateDirectory(PickupDirectory);
                using (var message = new MailMessage(from, toAddress, subject ?? "", body ?? "") { IsBodyHtml = HtmlUtils.IsHtml(body) })
                using (var client = new SmtpClient { DeliveryMethod = SmtpDeliveryMethod.SpecifiedPickupDirectory, PickupDirectoryLocation = PickupDirectory })
                    client.Send(message);
                return "";
            }
            catch (Exception ex) when (ex is SmtpException || ex is FormatException || ex is ArgumentException || ex is IOException)
            {
                return ex.Message;
            }
        }
    }
}
