#region Using Directives
using System.Windows;
using System.Windows.Interop;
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
}
