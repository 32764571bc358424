using System;
using System.Security.Cryptography;
using System.Text;
using SelsaRen.Monitor.Shared.CRD.Types;

namespace SelsaRen.Monitor.Crd.Api.PocoObjects
{
    /// <summary>
    /// Console user. Password is stored encrypted (EncryptPassword); HashCode holds
    /// UserHashCode() so a changed record is not accepted at log in.
    /// </summary>
    public class MonitorUser
    {
        public Guid Id { get; set; }

        public string Username { get; set; }

        public string Password { get; set; }

        public string ParentUser { get; set; }

        public UserRole Role { get; set; }

        public string HashCode { get; set; }

        /// <summary>
        /// SHA-256 (hex) of Id, Username, Password, ParentUser and Role.
        /// </summary>
        public string UserHashCode()
        {
            string text = string.Join("|", Id.ToString("D"), Username ?? string.Empty, Password ?? string.Empty,
                ParentUser ?? string.Empty, ((int)Role).ToString(System.Globalization.CultureInfo.InvariantCulture));
            using (var sha = SHA256.Create())
            {
                byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(text));
                var result = new StringBuilder(hash.Length * 2);
                foreach (byte b in hash)
                {
                    result.Append(b.ToString("X2"));
                }
                return result.ToString();
            }
        }
    }
}
