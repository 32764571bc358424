/*
 * Holds SMTP connection settings for editing. Host and Port raise change notifications through the
 * base class and carry validation attributes. Host's required-field message comes from the GUI
 * string resources.
 */
using System.ComponentModel.DataAnnotations;

namespace SelsaRen.Monitor.Wpf.ViewModels
{
    public class SmtpSettingsData : Shared.DotNet.NotifyPropertyChanged
    {
        private string m_host;
        /// <summary>
        /// Defaults to 25 for new instances. The Range attribute accepts 0 to 65535, the full
        /// 16-bit port range.
        /// </summary>
        private int m_port = 25;

        public System.Guid Id { get; set; }
        
        [Required(ErrorMessageResourceName = "HostIsRequired", ErrorMessageResourceType = typeof(Properties.GuiStrings))]
        public string Host
        {
            get { return m_host; }
            set
            {
                m_host = value;
                Notify(() => Host);
            }
        }

        [Required]
        [Range(0, 65535)]
        public int Port 
        {
            get { return m_port; }
            set
            {
                m_port = value;
                Notify(() => Port);
            }
        }

        public bool EnableSSL { get; set; }

        public string UserName { get; set; }

        public string Password { get; set; }
    }
}
