namespace Selsania.Flux.Core.Services.MailHandlers
{
    /// <summary>
    /// Sends a StandardMailMessage through some mail transport
    /// </summary>
    public interface IMailHandler
    {
        /// <summary>
        /// SimpleMail sends the message over SMTP using the FluxConfig mail settings.
        /// </summary>
        void SendMail(StandardMailMessage mm);
    }
}
