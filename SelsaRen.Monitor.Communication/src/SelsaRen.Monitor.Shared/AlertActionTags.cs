using System;
using System.Linq;

namespace SelsaRen.Monitor.Shared
{
    public static class AlertActionTags
    {
        private static readonly string[] s_actionTags =
            Enum.GetNames(typeof(AlertActionTag)).Select(name => "%" + name + "%").ToArray();

        /// <summary>
        /// Every AlertActionTag as it is written in a text, e.g. "%MachineName%", in enum order.
        /// </summary>
        public static string[] ActionTags
        {
            get { return s_actionTags; }
        }
    }
}
