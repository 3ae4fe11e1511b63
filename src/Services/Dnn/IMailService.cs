/*
 * Declares sending DNN system mail to a user, SMTP client authentication per portal, and HTML
 * detection and text conversion for message bodies.
 */
using PlantAnApp.Actions.Models;
using System.Net.Mail;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Users;
using DotNetNuke.Services.Mail;

namespace SelteRo.Common2.Services.Dnn
{
    public interface IMailService
    {
        void SendDnnMail(UserInfo toUserInfo, MessageType messageType, PortalSettings portalSettings);

        void SendDnnMail(UserInfo toUserInfo, string fromEmail, MessageType msgType, PortalSettings settings);

        void Authenticate(SmtpClient smtpClient, int? portalId);

        /// <summary>
        /// Also takes explicit SMTP credentials, and the portal id may be null.
        /// </summary>
        void Authenticate(SmtpClient smtpClient, int? portalId, ActionCredentials smtpCreds);

        bool IsHtml(string content);

        string ConvertToText(string htmlContent);
    }
}
