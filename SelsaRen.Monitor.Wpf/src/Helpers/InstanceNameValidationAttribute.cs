using System.ComponentModel.DataAnnotations;
using System.Linq;
using SelsaRen.Monitor.Crd.Api;

namespace SelsaRen.Monitor.Wpf.Helpers
{
    /// <summary>
    /// Validates a SQL Server instance given as "machine" (default instance) or
    /// "machine\instance", either as text or as a MonitorServer (its ServerFullName). The machine
    /// name takes letters, digits, '-', '_' and '.'; the instance name is at most 16 characters,
    /// starts with a letter and goes on with letters, digits, '_', '$' or '#'. Null is left to
    /// [Required].
    /// </summary>
    public class InstanceNameValidationAttribute : ValidationAttribute
    {
        private const int MaxInstanceNameLength = 16;

        public InstanceNameValidationAttribute()
            : base(@"Enter a machine name or machine name\instance name.")
        {
        }

        public override bool IsValid(object value)
        {
            if (value == null)
            {
                return true;
            }

            MonitorServer server = value as MonitorServer;
            string name = server != null ? server.ServerFullName : value as string;
            if (string.IsNullOrEmpty(name))
            {
                return false;
            }

            string[] parts = name.Split('\\');
            if (parts.Length > 2 || !IsMachineName(parts[0]))
            {
                return false;
            }

            return parts.Length == 1 || IsInstanceName(parts[1]);
        }

        private static bool IsMachineName(string machine)
        {
            return machine.Length > 0 && machine.All(c => char.IsLetterOrDigit(c) || c == '-' || c == '_' || c == '.');
        }

        private static bool IsInstanceName(string instance)
        {
            return instance.Length > 0 && instance.Length <= MaxInstanceNameLength && char.IsLetter(instance[0])
                && instance.All(c => char.IsLetterOrDigit(c) || c == '_' || c == '$' || c == '#');
        }
    }
}
