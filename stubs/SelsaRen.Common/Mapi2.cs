// Stand-in for the maker's Simple MAPI wrapper (SelsaRen.Common.Win32.Mapi2): there is no MAPI here,
// so no mail is sent and a non-empty failure status is returned for the caller's own fallback.
using System.Linq;

namespace SelsaRen.Common.Win32.Mapi2
{
    public static class Mapi2
    {
        /// <summary>
        /// Opens a new mail in the default MAPI client.
        /// </summary>
        /// <returns>Empty when the mail was handed to the client, otherwise the reason it was not.</returns>
        public static string ShowMail(string to, string subject, string body, string[] attachmentPaths)
        {
            int attachments = attachmentPaths == null ? 0 : attachmentPaths.Count(p => !string.IsNullOrEmpty(p));
            return string.Format("Simple MAPI is not available: the mail to {0} ({1} attachment(s)) was not sent.",
                to, attachments);
        }
    }
}
