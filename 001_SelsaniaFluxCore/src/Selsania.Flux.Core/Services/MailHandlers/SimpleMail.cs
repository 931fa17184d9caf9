/*
 * Builds a System.Net.Mail message from a StandardMailMessage and sends it through the configured
 * SMTP server, disposing both the message and the client afterwards.
 */
using System.Net;
using System.Net.Mail;
using System.Net.Mime;
using Selsania.Flux.Core.Services.Configuration;

namespace Selsania.Flux.Core.Services.MailHandlers
{
    public class SimpleMail : IMailHandler
    {
        public void SendMail(StandardMailMessage mm)
        {
            using (var message = new MailMessage())
            using (var client = new SmtpClient(FluxConfig.MailServer))
            {
                message.From = new MailAddress(mm.From);
                message.To.Add(mm.To);
                // CC and BCC are added only when they are non-empty, so a blank field adds no
                // recipient.
                if (mm.CC != "") message.CC.Add(mm.CC);
                if (mm.BCC != "") message.Bcc.Add(mm.BCC);

                message.Subject = mm.Subject;
                message.Body = mm.Body;
                message.IsBodyHtml = mm.BodyIsHtml;

                // Credentials are attached only when a mail username is configured; otherwise the
                // client sends without them.
                if (FluxConfig.MailUsername != "")
                {
                    client.Credentials = new NetworkCredential(FluxConfig.MailUsername, FluxConfig.MailPassword);
                }

                client.Send(message);
            }
        }
    }
}
