using System.IO;
using System.Xml.Serialization;

namespace SelsaRen.Monitor.Wpf
{
    /// <summary>
    /// Where the monitoring service runs (SignalR host and port), as chosen in the locate-service
    /// dialog. Kept as XML in ServiceLocation.xml in the product's ProgramData folder; when the
    /// file is missing the callers fall back to the app settings.
    /// </summary>
    public class ServiceLocationInfo
    {
        private const string FileName = "ServiceLocation.xml";

        public string ServiceHost { get; set; }

        public int ServicePort { get; set; }

        private static string FilePath
        {
            get { return Path.Combine(SelsaRen.Monitor.Shared.FileSystem.MonitorProgramDataFolder, FileName); }
        }

        public static bool FileExists()
        {
            return File.Exists(FilePath);
        }

        /// <summary>
        /// Reads the saved location; throws if the file is missing or not valid.
        /// </summary>
        public static ServiceLocationInfo Load()
        {
            using (FileStream stream = File.OpenRead(FilePath))
            {
                return (ServiceLocationInfo)new XmlSerializer(typeof(ServiceLocationInfo)).Deserialize(stream);
            }
        }

        /// <summary>
        /// Writes the location, creating the folder if needed and replacing an earlier file.
        /// </summary>
        public static void Save(ServiceLocationInfo info)
        {
            string path = FilePath;
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (FileStream stream = File.Create(path))
            {
                new XmlSerializer(typeof(ServiceLocationInfo)).Serialize(stream, info);
            }
        }
    }
}
