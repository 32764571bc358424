// Stands in for Telerik UI for WPF; a plain replacement of RadWindow: a HeaderedContentControl that,
// when shown, hosts itself in a WPF Window created for it (so ParentOfType<Window>() from it or its
// content finds that Window), and gives the Window's state, size and close back to its callers.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Interop;

namespace Telerik.Windows.Controls
{
    public class RadWindow : HeaderedContentControl
    {
        public static readonly DependencyProperty LeftProperty = DependencyProperty.Register(
            "Left", typeof(double), typeof(RadWindow), new FrameworkPropertyMetadata(double.NaN, OnLeftChanged));

        public static readonly DependencyProperty TopProperty = DependencyProperty.Register(
            "Top", typeof(double), typeof(RadWindow), new FrameworkPropertyMetadata(double.NaN, OnTopChanged));

        public static readonly DependencyProperty WindowStateProperty = DependencyProperty.Register(
            "WindowState", typeof(WindowState), typeof(RadWindow),
            new FrameworkPropertyMetadata(WindowState.Normal, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnWindowStateChanged));

        public static readonly DependencyProperty SizeToContentProperty = DependencyProperty.Register(
            "SizeToContent", typeof(bool), typeof(RadWindow), new FrameworkPropertyMetadata(false, OnSizeToContentChanged));

        /// <summary>The Window this RadWindow is shown in; null while it is not shown.</summary>
        private Window m_host;

        static RadWindow()
        {
            // The host Window shows the header as its title, so the template shows the content only.
            Templates.Use(DefaultStyleKeyProperty, typeof(RadWindow), Templates.Control("HeaderedContentControl",
                "<Border Background=\"{TemplateBinding Background}\" BorderBrush=\"{TemplateBinding BorderBrush}\"" +
                " BorderThickness=\"{TemplateBinding BorderThickness}\" Padding=\"{TemplateBinding Padding}\"><ContentPresenter /></Border>"));
        }

        public event EventHandler WindowStateChanged;

        public event EventHandler<WindowClosedEventArgs> Closed;

        public double Left
        {
            get { return (double)GetValue(LeftProperty); }
            set { SetValue(LeftProperty, value); }
        }

        public double Top
        {
            get { return (double)GetValue(TopProperty); }
            set { SetValue(TopProperty, value); }
        }

        public WindowState WindowState
        {
            get { return (WindowState)GetValue(WindowStateProperty); }
            set { SetValue(WindowStateProperty, value); }
        }

        /// <summary>True: the window takes the size of its content; false: it keeps its own size.</summary>
        public bool SizeToContent
        {
            get { return (bool)GetValue(SizeToContentProperty); }
            set { SetValue(SizeToContentProperty, value); }
        }

        /// <summary>The window (or the content of a window) this window belongs to.</summary>
        public ContentControl Owner { get; set; }

        public bool? DialogResult { get; set; }

        public void Show()
        {
            Window host = EnsureHost();
            host.Show();
            host.Activate();
        }

        /// <summary>Shows the window modally; returns the DialogResult set before it was closed.</summary>
        public bool? ShowDialog()
        {
            DialogResult = null;
            EnsureHost().ShowDialog();
            return DialogResult;
        }

        public void Close()
        {
            if (m_host != null)
            {
                m_host.Close();
            }
        }

        private Window EnsureHost()
        {
            if (m_host != null)
            {
                return m_host;
            }

            var host = new Window { ShowInTaskbar = false, Content = this };
            host.SetBinding(Window.TitleProperty, new Binding("Header") { Source = this, TargetNullValue = string.Empty });

            Window ownerWindow = Owner as Window ?? (Owner == null ? null : Owner.ParentOfType<Window>());
            // A Window can only own another once it has been shown (it has a handle).
            if (ownerWindow != null && new WindowInteropHelper(ownerWindow).Handle != IntPtr.Zero)
            {
                host.Owner = ownerWindow;
            }

            if (!double.IsNaN(Left) && !double.IsNaN(Top))
            {
                host.WindowStartupLocation = WindowStartupLocation.Manual;
                host.Left = Left;
                host.Top = Top;
            }
            else
            {
                host.WindowStartupLocation = host.Owner != null ? WindowStartupLocation.CenterOwner : WindowStartupLocation.CenterScreen;
            }

            // A window with a set Width or Height first takes the size of this control; after that the
            // size belongs to the host, so the user can resize it and the content follows.
            bool sized = !double.IsNaN(Width) || !double.IsNaN(Height);
            host.SizeToContent = SizeToContent || sized ? System.Windows.SizeToContent.WidthAndHeight : System.Windows.SizeToContent.Manual;
            if (sized && !SizeToContent)
            {
                host.ContentRendered += (s, e) =>
                {
                    host.SizeToContent = System.Windows.SizeToContent.Manual;
                    ClearValue(WidthProperty);
                    ClearValue(HeightProperty);
                };
            }

            host.WindowState = WindowState;
            host.StateChanged += Host_StateChanged;
            host.LocationChanged += Host_LocationChanged;
            host.Closed += Host_Closed;
            m_host = host;
            return host;
        }

        private void Host_StateChanged(object sender, EventArgs e)
        {
            SetCurrentValue(WindowStateProperty, m_host.WindowState);
            EventHandler handler = WindowStateChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        private void Host_LocationChanged(object sender, EventArgs e)
        {
            SetCurrentValue(LeftProperty, m_host.Left);
            SetCurrentValue(TopProperty, m_host.Top);
        }

        private void Host_Closed(object sender, EventArgs e)
        {
            Window host = m_host;
            m_host = null;
            host.StateChanged -= Host_StateChanged;
            host.LocationChanged -= Host_LocationChanged;
            host.Closed -= Host_Closed;
            // Frees this control so it can be shown again in a new host.
            host.Content = null;

            EventHandler<WindowClosedEventArgs> handler = Closed;
            if (handler != null)
            {
                handler(this, new WindowClosedEventArgs());
            }
        }

        private static void OnLeftChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var window = (RadWindow)d;
            if (window.m_host != null && !double.IsNaN((double)e.NewValue) && window.m_host.Left != (double)e.NewValue)
            {
                window.m_host.Left = (double)e.NewValue;
            }
        }

        private static void OnTopChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var window = (RadWindow)d;
            if (window.m_host != null && !double.IsNaN((double)e.NewValue) && window.m_host.Top != (double)e.NewValue)
            {
                window.m_host.Top = (double)e.NewValue;
            }
        }

        private static void OnWindowStateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var window = (RadWindow)d;
            if (window.m_host != null && window.m_host.WindowState != (WindowState)e.NewValue)
            {
                window.m_host.WindowState = (WindowState)e.NewValue;
            }
        }

        private static void OnSizeToContentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var window = (RadWindow)d;
            if (window.m_host != null)
            {
                window.m_host.SizeToContent = (bool)e.NewValue ? System.Windows.SizeToContent.WidthAndHeight : System.Windows.SizeToContent.Manual;
            }
        }
    }

    /// <summary>Arguments of RadWindow.Closed.</summary>
    public class WindowClosedEventArgs : EventArgs
    {
    }
}
