namespace SelsaRen.Monitor.Wpf.Dialogs
{
	/// <summary>
	/// Enum to define predefined layout
	/// </summary>
	public enum PredefinedDialogLayout
	{
		/// <summary>
		/// Two buttons: YES / No
		/// </summary>
		Question,

		/// <summary>
		/// One button: OK
		/// </summary>
		Information,

		/// <summary>
		/// One button: OK Icon: Error icon
		/// </summary>
		Error,

		/// <summary>
		/// One button: OK Icon: Warning icon
		/// </summary>
		Warning 
	}//end:enum
}
