/*
 * Represents one exported report file on disk, with its name, path, export date and a format taken
 * from the file extension, plus three commands the view binds to. Open passes the path to
 * Process.Start, Save copies the file to a location the user picks, and Remove deletes it and then
 * sets the parent ReportViewModel's ExportedReports to null. Each command logs the file and
 * process exceptions it lists instead of rethrowing them. ExportFormatViewModel pairs a format
 * identifier with the name shown to the user.
 */
namespace SelsaRen.Monitor.Wpf.ViewModels
{
    using System;
    using System.IO;
    using Microsoft.Win32;
    using SelsaRen.Common.Logging;
    using GalaSoft.MvvmLight.Command;

    /// <summary>
    /// Instance of exported report
    /// </summary>
    public class ExportedReportViewModel
    {
        /// <summary>
        /// Owning report view model; only Remove touches it, by clearing its ExportedReports after
        /// a successful delete.
        /// </summary>
        private readonly ReportViewModel m_parent;

        /// <summary>
        /// Instance of report exported
        /// </summary>
        /// <param name="reportName">Name of created report</param>
        /// <param name="pathName">Full path to report file</param>
        /// <param name="date">Date of export</param>
        /// <param name="parent">Link to parent</param>
        public ExportedReportViewModel(string reportName, string pathName, DateTime date, ReportViewModel parent)
        {
            ReportName = reportName;
            PathName = pathName;
            Date = date;          
            m_parent = parent;

            var extension = Path.GetExtension(pathName);
            // Format is the extension without its dot, upper-cased, e.g. ".pdf" becomes "PDF". A
            // path with no extension has no format.
            Format = !string.IsNullOrEmpty(extension) ? extension.Substring(1).ToUpper() : null;

            // These commands are built once here with no can-execute check, so they stay enabled
            // for the object's whole life.
            OpenCommand = new RelayCommand(Open);
            SaveCommand = new RelayCommand(Save);
            RemoveCommand = new RelayCommand(Remove);
        }

        /// <summary>
        /// Save file as
        /// </summary>
        private void Save()
        {
            // The dialog suggests ReportName as the file name and sets no filter or extension.
            SaveFileDialog saveFileDialog = new SaveFileDialog
            {
                FileName = ReportName
            };

            // ShowDialog returns a nullable bool, so only an explicit true counts as confirmed;
            // false or null means the user cancelled.
            var result = saveFileDialog.ShowDialog();

            if (result == true)
            {
                string targetFile = saveFileDialog.FileName;
                try
                {
                    // Passing true overwrites an existing target file; the exported file stays
                    // where it is and PathName does not change.
                    File.Copy(PathName, targetFile, true);
                }
                catch (UnauthorizedAccessException ex)
                {
                    Logger.Exception(ex);
                }
                catch (ArgumentException ex)
                {
                    Logger.Exception(ex);
                }
                catch (DirectoryNotFoundException ex)
                {
                    Logger.Exception(ex);
                }
                catch (FileNotFoundException ex)
                {
                    Logger.Exception(ex);
                }
                catch (IOException ex)
                {
                    // This catch follows the FileNotFound and DirectoryNotFound clauses because
                    // both derive from IOException, and C# rejects a catch that an earlier clause
                    // already covers.
                    Logger.Exception(ex);
                }
                catch (NotSupportedException ex)
                {
                    Logger.Exception(ex);
                }
            }
        }
        
        /// <summary>
        /// Open file
        /// </summary>
        private void Open()
        {
            try
            {
                // A missing file or a path with no program to open it ends in one of the catches
                // below, so the user sees nothing and the failure is only logged.
                System.Diagnostics.Process.Start(PathName);
            }
            catch (FileNotFoundException ex)
            {
                Logger.Exception(ex);
            }
            catch (System.ComponentModel.Win32Exception ex)
            {
                Logger.Exception(ex);
            }
            catch (ObjectDisposedException ex)
            {
                Logger.Exception(ex);
            }
        }

        /// <summary>
        /// Remove file
        /// </summary>
        private void Remove()
        {
            try
            {
                System.IO.File.Delete(this.PathName);
                // This runs only if Delete did not throw, so the parent is reset only after the
                // file is removed or was already gone.
                m_parent.ExportedReports = null;
            }
            catch (ArgumentException ex)
            {
                Logger.Exception(ex);
            } 
            catch (DirectoryNotFoundException ex)
            {
                Logger.Exception(ex);
            } 
            catch (IOException ex)
            {
                Logger.Exception(ex);
            } 
            catch (UnauthorizedAccessException ex)
            {
                Logger.Exception(ex);
            }
            catch (NotSupportedException ex)
            {
                Logger.Exception(ex);
            }
        }

        /// <summary>
        /// All values are set once in the constructor and raise no change notifications, so
        /// bindings read them a single time.
        /// </summary>
        public string ReportName { get; private set; }
        public string PathName { get; private set; }
        public DateTime Date { get; private set; }
        public string Format { get; private set; }
        public RelayCommand OpenCommand { get; private set; }
        public RelayCommand SaveCommand { get; private set; }
        public RelayCommand RemoveCommand { get; private set; }
        
    }

    /// <summary>
    /// Instance of exporting format
    /// </summary>
    public class ExportFormatViewModel
    {
        /// <summary>
        /// Instance of format
        /// </summary>
        /// <param name="format">Enum identifier (string presentation)</param>
        /// <param name="displayName">Display name for report (UI filter description)</param>
        public ExportFormatViewModel(string format, string displayName)
        {
            Format = format;
            DisplayName = displayName;
        }

        public string Format { get; private set; }
        public string DisplayName { get; private set; }
    }
}
