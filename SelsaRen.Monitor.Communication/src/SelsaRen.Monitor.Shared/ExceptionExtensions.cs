using System;
using System.Text;

namespace SelsaRen.Monitor.Shared
{
    public static class ExceptionExtensions
    {
        /// <summary>
        /// Messages of the exception and of all its inner exceptions, one per line.
        /// </summary>
        public static string AllNestedMessages(this Exception exception)
        {
            var messages = new StringBuilder();
            for (Exception current = exception; current != null; current = current.InnerException)
            {
                if (messages.Length > 0)
                {
                    messages.AppendLine();
                }
                messages.Append(current.Message);
            }
            return messages.ToString();
        }
    }
}
