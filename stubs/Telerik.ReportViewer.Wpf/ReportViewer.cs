// Stands in for the Telerik Reporting WPF viewer; a plain replacement. It shows the document of its
// report source in a scrolling page area named PageScrollViewer, scaled by ZoomPercent, and raises
// RenderingEnd once a new source has been laid out. It does not lay out report pages.
using System;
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

        private static object PageContent(ReportSource source)
        {
            var instance = source as InstanceReportSource;
            return instance != null ? instance.ReportDocument : (object)source;
        }

        private static void OnReportSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var viewer = (ReportViewer)d;
            if (viewer.m_page != null)
            {
                viewer.m_page.Content = PageContent((ReportSource)e.NewValue);
            }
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
