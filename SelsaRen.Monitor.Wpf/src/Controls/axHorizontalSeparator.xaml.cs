using System.Windows;
using System.Windows.Controls;

namespace SelsaRen.Monitor.Wpf.Controls
{
	/// <summary>
	/// Represents a horizontal separator user control
	/// </summary>
	public partial class axHorizontalSeparator : UserControl
	{
        /// <summary>
        /// Represents a dependency property that represents a header
        /// </summary>
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register("Header", typeof(string), typeof(axHorizontalSeparator), new PropertyMetadata(""));

		/// <summary>
		/// Gets or sets a header value
		/// </summary>
		public string Header
		{
			get { return GetValue(HeaderProperty) as string; }
			set { SetValue(HeaderProperty, value); }
		}

		/// <summary>
		/// Constructor
		/// </summary>
		public axHorizontalSeparator()
		{
			InitializeComponent();

			// Setting the DataContext on the inner grid, not on the control, points the Header
			// binding here while the control still inherits its host's DataContext.
			horizontalSeparator.DataContext = this;
		}
	}
}
