using System;
using System.Windows;
using System.Windows.Interop;
using Telerik.Windows;
using Telerik.Windows.Controls;
using SelsaRen.Monitor.Wpf.Dialogs;


namespace SelsaRen.Monitor.Wpf
{
	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	public partial class MainWindow : Telerik.Windows.Controls.RadWindow, System.Windows.Interop.IWin32Window
	{
		//used to remembed window's state after it was minimized
		public static bool WasWindowStateMinimized = false;

		/// <summary>
		/// SizeToContent is turned off after the XAML loads so the window keeps its own size
		/// instead of shrinking to the ribbon and docking content.
		/// </summary>
		public MainWindow()
		{
			this.InitializeComponent();
            base.SizeToContent = false;
		}//end: ctor
		
		/// <summary>
		/// show 'locate windows service' screen
		/// </summary>
		public void LocateWindowsService_Click(object sender, RoutedEventArgs e)
		{
			// Owner is set before ShowDialog so the dialog stays above the main window and blocks
			// it until closed.
			LocateServiceDialog locateDialog = new LocateServiceDialog();
            locateDialog.Owner = this;
			locateDialog.ShowDialog();
		}//end: LocateWindowsService_Click

		/// <summary>
		/// show 'register server' screen
		/// </summary>
		private void RegisterServer_Click(object sender, RoutedEventArgs e)
		{
			RegisterServerDialog serverDialog = new RegisterServerDialog();
            serverDialog.Owner = this;
            serverDialog.ShowDialog();
		}//end: RegisterServer_Click


		/// <summary>
		/// show options dialog
		/// </summary>
		private void Options_Click(object sender, RoutedEventArgs e)
		{
			OptionsDialog optionsDialog = new OptionsDialog();
            optionsDialog.Owner = this;
            optionsDialog.ShowDialog();
		}//end: Options_Click

		/// <summary>
		/// provide focus to Servers tree view programatically
		/// servers summary item gains focus after any operation that affects servers tree control (eg starting/pausing maintenance
		/// registering server etc...) because binding status is changing evoking unwanted behavior
		/// </summary>
		private void serversRadPanelBarItem_Selected(object sender, RadRoutedEventArgs e)
		{
			this.trVwServers.Focus();
		}//end: serversRadPanelBarItem_Selected
		
		/// <summary>
		/// IWin32Window – This method is implemented for each window that is opened (it returns Handle) 
		/// it’s used when an open file dialog is opened so it will be a child of the main window
		/// </summary>
		public IntPtr Handle
		{
			// Returns the handle of the hosting WPF Window, not of the RadWindow itself, because
			// only the host has a native window.
			get
			{
				WindowInteropHelper helper = new WindowInteropHelper(this.ParentOfType<Window>());
				return helper.Handle;
			}
		}//end: Handle

		/// <summary>
		/// IWin32Window – This method is implemented for each window that is opened
		/// it’s used when an open file dialog is opened so it will be a child of the main window
		/// </summary>
		public System.Windows.Forms.IWin32Window GetWindow()
		{
			// Wraps the host window handle for WinForms APIs that need an owner window.
			return System.Windows.Forms.NativeWindow.FromHandle(this.Handle);
		}//end: GetWindow

		/// <summary>
		/// Keeps the static flag in step with the current state, so it reads true only while the
		/// window is minimized.
		/// </summary>
		private void rwMain_WindowStateChanged(object sender, EventArgs e)
		{
			//check if window is minimized
			if (this.WindowState == System.Windows.WindowState.Minimized)
			{
				WasWindowStateMinimized = true;
			}
			else
			{
				WasWindowStateMinimized = false;
			}
		}//end: rwMain_WindowStateChanged

        private void chartFilterButton_Loaded(object sender, RoutedEventArgs e)
        {
        }
		
	}//end: class
}//end: SelsaRen.Monitor
