/*
 * Holds one mail message as plain settable values for an IMailHandler to send; it does no sending
 * or checking of its own.
 */
namespace Selsania.Flux.Core.Services.MailHandlers
{
    /// <summary>
    /// A transport-neutral mail message handed to an IMailHandler
    /// </summary>
    public class StandardMailMessage
    {
        /// <summary>
        /// Every field starts as an empty string or false, so an unset property reads as "" rather
        /// than null.
        /// </summary>
        private string _From = "";
        private string _To = "";
        private string _CC = "";
        private string _BCC = "";
        private string _Subject = "";
        private string _Body = "";
        private bool _BodyIsHtml = false;

        public string From { get { return _From; } set { _From = value; } }
        public string To { get { return _To; } set { _To = value; } }
        public string CC { get { return _CC; } set { _CC = value; } }
        public string BCC { get { return _BCC; } set { _BCC = value; } }
        public string Subject { get { return _Subject; } set { _Subject = value; } }
        public string Body { get { return _Body; } set { _Body = value; } }
        /// <summary>
        /// Tells the handler whether Body is HTML or plain text.
        /// </summary>
        public bool BodyIsHtml { get { return _BodyIsHtml; } set { _BodyIsHtml = value; } }
    }
}
