using System;
using System.IO;

namespace SelsaRen.Monitor.Shared
{
    /// <summary>
    /// Folders of the product under %ProgramData%\SelsaRen\EvvoNo. The properties only build the
    /// paths; they do not create the folders.
    /// </summary>
    public static class FileSystem
    {
        public static string MonitorProgramDataFolder
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "SelsaRen", "EvvoNo"); }
        }

        public static string MonitorLogFolder
        {
            get { return Path.Combine(MonitorProgramDataFolder, "Logs"); }
        }

        /// <summary>
        /// Folder the log archives are written to.
        /// </summary>
        public static string MonitorLogTempFolderPath
        {
            get { return Path.Combine(MonitorLogFolder, "TEMP"); }
        }

        /// <summary>
        /// Folder of exported reports.
        /// </summary>
        public static string MonitorDocumentsFolder
        {
            get { return Path.Combine(MonitorProgramDataFolder, "Documents"); }
        }

        /// <summary>
        /// With prepare, creates the log temp folder and empties it; otherwise deletes it.
        /// </summary>
        public static void MonitorLogTempFolder(bool prepare)
        {
            string path = MonitorLogTempFolderPath;
            if (Directory.Exists(path))
            {
                Directory.Delete(path, true);
            }
            if (prepare)
            {
                Directory.CreateDirectory(path);
            }
        }
    }
}
