/*
 * Names notification kinds; Default, being first, is zero and default(NotificationType).
 */
namespace SelsaRen.Monitor.Wpf.Controls
{
	public enum NotificationType
	{
		Default,
		Info,
		Error,
		ActivateError,
		Confirm,
		ConfirmError,
		None
	}
}
