using System.Windows;
using System.Threading;
using SelsaRen.Common.Logging;
using ProductInfo = SelsaRen.Common.Misc.ProductInfo;
using System;
using GalaSoft.MvvmLight.Threading;
using FileSystem = SelsaRen.Monitor.Shared.FileSystem;
using Telerik.Windows.Controls;

namespace SelsaRen.Monitor.Wpf
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Runs once before any App member is used, so the MVVM Light dispatcher helper is set up
        /// before any window or view model needs it.
        /// </summary>
        static App()
        {
            DispatcherHelper.Initialize();
        }

        public static MainWindow MainWindow { get; private set; }

		private Mutex m_appMutex;

        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            Logger.Error("Unhandled exception: {0}", e.ExceptionObject.ToString());
        }

        /// <summary>
        /// Handlers are hooked and logging is configured before any window is built, so failures
        /// while creating the main window still reach the log.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            // Registered first so an unhandled exception anywhere later in startup is logged.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

            m_appMutex = new Mutex(false, "EvvoNo");

            base.OnStartup(e);

            // Lowers the default animation frame rate for every Timeline to 10 frames per second;
            // it must run before any animation reads the metadata.
            System.Windows.Media.Animation.Timeline.DesiredFrameRateProperty.OverrideMetadata(
                typeof(System.Windows.Media.Animation.Timeline),
                new System.Windows.FrameworkPropertyMetadata { DefaultValue = 10 }
            );

			Logger.LogFileName = "EvvoNoConsole.log";
			Logger.LogFolder = FileSystem.MonitorLogFolder;
			// Caps the log file at 5,000,000 bytes.
			Logger.MaxLogSize = 5000000;//5MB
			Logger.Level = LoggingLevel.Trace;
			Logger.Info("Starting monitor console SelsaRen Monitor {0}", ProductInfo.Version.ToString());
            #region StartUp code

            // Any startup failure is logged; with no main window built, the app shuts down, as
            // nothing else would end it.
            try
            {
                #region RadControls default theme
                StyleManager.ApplicationTheme = new Windows8Theme();
                
                Telerik.Windows.Controls.Windows8Palette.Palette.AccentColor = (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FFF0F0F0");
                Telerik.Windows.Controls.Windows8Palette.Palette.BasicColor = (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FFC6C6C6");
                #endregion
                // Main window is a child window of mainwindowview. In this way we managed to show taskbar icon and hide WPF window from ALT+TAB
                MainWindow = new MainWindow();
                MainWindow.Show();
                ShowInTaskbar(MainWindow, "SelsaRen Monitor");

            }
            catch (Exception exception)
            {
                Logger.Exception(exception);
                if (MainWindow == null)
                {
                    Shutdown();
                }
            }

            #endregion

        }
		
		/// <summary>
		/// The RadWindow is hosted inside a plain WPF Window, so taskbar visibility and title must
		/// be set on that parent after Show has created it.
		/// </summary>
		public void ShowInTaskbar(RadWindow control, string title)
		{
			control.Show();
			// Only valid after Show; before that no parent Window exists.
			Window windowParent = control.ParentOfType<Window>();
			windowParent.ShowInTaskbar = true;
			windowParent.Title = title;
		}

        /// <summary>
        /// Shows the main window after a log in; it is built here only when start-up has not built
        /// it.
        /// </summary>
        public static void ShowMainWindow()
        {
            if (MainWindow == null)
            {
                MainWindow = new MainWindow();
            }
            ((App)Current).ShowInTaskbar(MainWindow, "SelsaRen Monitor");
        }
    }//end: class
}
