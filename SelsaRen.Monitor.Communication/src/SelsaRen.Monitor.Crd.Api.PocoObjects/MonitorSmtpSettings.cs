using System;

namespace SelsaRen.Monitor.Crd.Api.PocoObjects
{
    /// <summary>
    /// SMTP provider; Password is stored encrypted (EncryptPassword).
    /// </summary>
    public class MonitorSmtpSettings
    {
        public Guid Id { get; set; }

        public string Host { get; set; }

        public int Port { get; set; }

        public bool EnableSSL { get; set; }

        public string UserName { get; set; }

        public string Password { get; set; }
    }
}
