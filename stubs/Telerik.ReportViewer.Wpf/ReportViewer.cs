// Stands in for the Telerik Reporting WPF viewer; a plain replacement. It shows the document of its
// report source in a scrolling page area named PageScrollViewer, scaled by ZoomPercent, and raises
// RenderingEnd once a new source has been laid out. A report document is shown as one page: its title,
// text lines and tables; it does not lay out report pages.
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Threading;
using Telerik.Reporting;

namespace Telerik.ReportViewer.Wpf
{
    public class ReportViewer : Control
    {
        public static readonly DependencyProperty ReportSourceProperty = DependencyProperty.Register(
            "ReportSource", typeof(ReportSource), typeof(ReportViewer), new FrameworkPropertyMetadata(null, OnReportSourceChanged));

        public static readonly DependencyProperty ZoomPercentProperty = DependencyProperty.Register(
            "ZoomPercent", typeof(int), typeof(ReportViewer), new FrameworkPropertyMetadata(100, OnZoomPercentChanged));

        private readonly ScaleTransform m_zoom = new ScaleTransform(1, 1);

        private ContentPresenter m_page;

        static ReportViewer()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ReportViewer), new FrameworkPropertyMetadata(typeof(ReportViewer)));
            // Telerik's viewer template also has a toolbar for paging, printing and export. This
            // one holds only the scroll area and the page presenter that OnApplyTemplate looks up.
            var template = (ControlTemplate)XamlReader.Parse(
                "<ControlTemplate xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\"" +
                " xmlns:x=\"http://schemas.microsoft.com/winfx/2006/xaml\" TargetType=\"{x:Type Control}\">" +
                "<Border Background=\"{TemplateBinding Background}\" BorderBrush=\"{TemplateBinding BorderBrush}\" BorderThickness=\"{TemplateBinding BorderThickness}\">" +
                "<ScrollViewer x:Name=\"PageScrollViewer\" HorizontalScrollBarVisibility=\"Auto\" VerticalScrollBarVisibility=\"Auto\">" +
                "<ContentPresenter x:Name=\"PART_Page\" Margin=\"10\" />" +
                "</ScrollViewer></Border></ControlTemplate>");
            template.Seal();
            TemplateProperty.OverrideMetadata(typeof(ReportViewer), new FrameworkPropertyMetadata(template));
        }

        /// <summary>Raised when the viewer has laid out a new report source.</summary>
        public event EventHandler RenderingEnd;

        public ReportSource ReportSource
        {
            get { return (ReportSource)GetValue(ReportSourceProperty); }
            set { SetValue(ReportSourceProperty, value); }
        }

        /// <summary>The zoom, in percent of the page's own size.</summary>
        public int ZoomPercent
        {
            get { return (int)GetValue(ZoomPercentProperty); }
            set { SetValue(ZoomPercentProperty, value); }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            m_page = GetTemplateChild("PART_Page") as ContentPresenter;
            if (m_page != null)
            {
                m_page.LayoutTransform = m_zoom;
                m_page.Content = PageContent(ReportSource);
            }
        }

        /// <summary>
        /// No report processing or paging happens here, unlike in Telerik's viewer. A Report's
        /// items become WPF text blocks and a grid on one page, and any other source, or a document
        /// that is not a Report, is put in the presenter as it is.
        /// </summary>
        private static object PageContent(ReportSource source)
        {
            var instance = source as InstanceReportSource;
            var report = instance != null ? instance.ReportDocument as Report : null;
            if (report == null)
            {
                return instance != null ? instance.ReportDocument : (object)source;
            }

            var page = new StackPanel();
            page.Children.Add(new TextBlock { Text = report.DocumentName, FontSize = 20, FontWeight = FontWeights.Bold, Margin = new Thickness(0, 0, 0, 10) });
            foreach (var item in report.Items)
            {
                var text = item as Telerik.Reporting.TextBox;
                if (text != null)
                {
                    page.Children.Add(new TextBlock { Text = text.Value, TextWrapping = TextWrapping.Wrap });
                    continue;
                }

                var table = (Table)item;
                page.Children.Add(new TextBlock { Text = table.Title, FontSize = 14, FontWeight = FontWeights.Bold, Margin = new Thickness(0, 12, 0, 4) });
                int columns = table.Rows.Select(values => values.Length).Concat(new[] { table.Columns.Count }).Max();
                if (columns == 0)
                {
                    page.Children.Add(new TextBlock { Text = "No data." });
                    continue;
                }

                var grid = new Grid();
                for (int i = 0; i < columns; i++)
                {
                    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                    AddCell(grid, 0, i, i < table.Columns.Count ? table.Columns[i] : null, true);
                }
                for (int row = 0; row < table.Rows.Count; row++)
                {
                    for (int i = 0; i < table.Rows[row].Length; i++)
                    {
                        AddCell(grid, row + 1, i, Convert.ToString(table.Rows[row][i], CultureInfo.CurrentCulture), false);
                    }
                }
                page.Children.Add(grid);
            }
            return new Border { Background = Brushes.White, Padding = new Thickness(20), Child = page };
        }

        private static void AddCell(Grid grid, int row, int column, string text, bool header)
        {
            while (grid.RowDefinitions.Count <= row)
            {
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            }
            var cell = new TextBlock { Text = text, Margin = new Thickness(0, 1, 12, 1), FontWeight = header ? FontWeights.Bold : FontWeights.Normal };
            Grid.SetRow(cell, row);
            Grid.SetColumn(cell, column);
            grid.Children.Add(cell);
        }

        private static void OnReportSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var viewer = (ReportViewer)d;
            if (viewer.m_page != null)
            {
                viewer.m_page.Content = PageContent((ReportSource)e.NewValue);
            }
            // Here RenderingEnd follows only from a non-null source being set, not from report
            // processing. It is dropped if the source changed before the Loaded-priority callback
            // runs.
            if (e.NewValue != null)
            {
                // Raised after layout, when the page area and its scroll bars exist.
                viewer.Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new Action(() =>
                {
                    EventHandler handler = viewer.RenderingEnd;
                    if (handler != null && viewer.ReportSource == e.NewValue)
                    {
                        handler(viewer, EventArgs.Empty);
                    }
                }));
            }
        }

        private static void OnZoomPercentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var viewer = (ReportViewer)d;
            double scale = Math.Max(1, (int)e.NewValue) / 100.0;
            viewer.m_zoom.ScaleX = scale;
            viewer.m_zoom.ScaleY = scale;
        }
    }
}
