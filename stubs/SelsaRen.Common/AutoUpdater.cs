// Stand-in for the maker's update checker (SelsaRen.Common.Misc.AutoUpdater): there is no update
// server here, so a check finds nothing and the caller carries on unchanged.
using System.Diagnostics;

namespace SelsaRen.Common.Misc
{
    public static class AutoUpdater
    {
        /// <summary>
        /// Checks for a newer version. No update server exists here: nothing is downloaded or installed.
        /// </summary>
        /// <param name="owner">Owner of any window shown; not used here.</param>
        /// <param name="isRunnable">Whether the product is licensed to run.</param>
        public static void CheckForUpdates(object owner, bool isRunnable)
        {
            Trace.TraceInformation("Update check skipped: no update server is available (licensed: {0}).", isRunnable);
        }
    }
}
