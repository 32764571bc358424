#region Using Directives
using System.Windows;
using Telerik.Windows.Controls;
#endregion

namespace SelsaRen.Monitor.Wpf.Dialogs
{
	/// <summary>
	/// Layout of custom message box
	/// </summary>
	public enum CustomMessageBoxButtonCombo
	{
		/// <summary>
		/// Only one button Yes
		/// </summary>
		Yes,

		/// <summary>
		/// Two buttons Yes / No
		/// </summary>
		YesNo,

		/// <summary>
		/// Three buttons Yes / No / Cancel
		/// </summary>
		YesNoCancel
	}//end enum

	/// <summary>
	/// Modal message box: Yes / No for a question, OK for the other layouts
	/// </summary>
	public partial class CustomMessageBox : RadWindow
	{
		private MessageBoxResult m_result = MessageBoxResult.None;

		private CustomMessageBox(string text, PredefinedDialogLayout layout)
		{
			InitializeComponent();
			Header = layout.ToString();
			txtMessage.Text = text;
			bool isQuestion = layout == PredefinedDialogLayout.Question;
			btnYes.Visibility = btnNo.Visibility = isQuestion ? Visibility.Visible : Visibility.Collapsed;
			btnOk.Visibility = isQuestion ? Visibility.Collapsed : Visibility.Visible;
		}

		/// <summary>
		/// Shows the text and waits for an answer; closing the box without one gives None
		/// </summary>
		public static MessageBoxResult Show(string text, PredefinedDialogLayout layout, System.Windows.Controls.ContentControl owner = null)
		{
			var box = new CustomMessageBox(text, layout) { Owner = owner };
			box.ShowDialog();
			return box.m_result;
		}

		private void Button_Click(object sender, RoutedEventArgs e)
		{
			m_result = (MessageBoxResult)((FrameworkElement)sender).Tag;
			Close();
		}
	}
}
