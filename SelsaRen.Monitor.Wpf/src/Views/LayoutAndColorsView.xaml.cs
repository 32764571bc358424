namespace SelsaRen.Monitor.Wpf.Views
{
    /// <summary>
    /// Options page for the chart size and colours; its DataContext is a LayoutAndColorsViewModel.
    /// </summary>
    public partial class LayoutAndColorsView
    {
        public LayoutAndColorsView()
        {
            InitializeComponent();
        }
    }
}
