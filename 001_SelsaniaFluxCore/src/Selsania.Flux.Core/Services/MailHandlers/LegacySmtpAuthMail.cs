/*
 * Sends a StandardMailMessage through System.Web.Mail. Its addresses, subject, body and HTML flag
 * are copied onto a new MailMessage, CDO fields are added when a mail username is configured, and
 * the message is sent to the configured server.
 */
using System.Web.Mail;
using Selsania.Flux.Core.Services.Configuration;

namespace Selsania.Flux.Core.Services.MailHandlers
{
	public class LegacySmtpAuthMail: IMailHandler
	{
		public void SendMail(StandardMailMessage mm)
		{
			System.Web.Mail.MailMessage mail = new System.Web.Mail.MailMessage();

			mail.From = mm.From;
			mail.To = mm.To;
			mail.Cc = mm.CC;
			mail.Bcc = mm.BCC;

			mail.Subject = mm.Subject;
			mail.Body = mm.Body;
			if (mm.BodyIsHtml)
				mail.BodyFormat = MailFormat.Html;
			else
				mail.BodyFormat = MailFormat.Text;
			


			// An empty username skips all of these fields. Port 25 is fixed here, not read from
			// configuration.
			if (FluxConfig.MailUsername != "")
			{
				mail.Fields.Add ("http://schemas.microsoft.com/cdo/configuration/sendusing", 2);
				mail.Fields.Add("http://schemas.microsoft.com/cdo/configuration/smtpauthenticate", 1);
				mail.Fields.Add ("http://schemas.microsoft.com/cdo/configuration/sendusername", FluxConfig.MailUsername);
				mail.Fields.Add ("http://schemas.microsoft.com/cdo/configuration/sendpassword", FluxConfig.MailPassword);		 
				mail.Fields.Add ("http://schemas.microsoft.com/cdo/configuration/smtpserver", FluxConfig.MailServer);
				mail.Fields.Add ("http://schemas.microsoft.com/cdo/configuration/smtpserverport", 25);

			}

			// SmtpServer is static, so this value stays set for later SmtpMail sends.
			System.Web.Mail.SmtpMail.SmtpServer = FluxConfig.MailServer;
			System.Web.Mail.SmtpMail.Send(mail);
		}
	}
}
