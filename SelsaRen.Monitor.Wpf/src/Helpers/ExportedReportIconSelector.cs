namespace SelsaRen.Monitor.Wpf.Helpers
{
    using SelsaRen.Monitor.Wpf.ViewModels;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Provides dynamic switch for selecting a proper header icon.
    /// </summary>
    public class ExportedReportIconSelector : DataTemplateSelector
    {
        public DataTemplate PdfTemplate { get; set; }
        public DataTemplate WordTemplate { get; set; }
        public DataTemplate PowerPointTemplate { get; set; }
        public DataTemplate ExcelTemplate { get; set; }
        /// <summary>
        /// A template left unset makes SelectTemplate return null for that format.
        /// </summary>
        public DataTemplate DefaultTemplate { get; set; }

        /// <summary>
        /// Returns the icon template matching the file format of an exported report item.
        /// </summary>
        /// <param name="item"></param>
        /// <param name="container"></param>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            ExportedReportViewModel model = item as ExportedReportViewModel;
            if (model == null) 
            {
                return DefaultTemplate;
            }

            // Formats match exactly and case-sensitively, so "pdf" or "DOC" get DefaultTemplate; a
            // null Format also falls to the default.
            switch (model.Format)
            {
                case "PDF": 
                    return PdfTemplate;
                case "DOCX": 
                    return WordTemplate;
                case "PPTX": 
                    return PowerPointTemplate;
                // XLS and XLSX share the Excel icon.
                case "XLS": 
                case "XLSX": 
                    return ExcelTemplate;
                default: 
                    return DefaultTemplate;
            }
        }
    }
}
