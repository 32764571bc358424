/*
 * Inserts a clicked tag's text into the query box. Assigning SelectedText replaces the selection
 * with the selection plus the tag, so with nothing selected the tag is inserted at the caret.
 */
using System.Windows.Controls;
using System.Windows.Input;

namespace SelsaRen.Monitor.Wpf.Controls
{
    /// <summary>
    /// 
    /// </summary>
    public partial class axCustomMetric : UserControl
    {
		#region Constructor
		/// <summary>
		/// 
		/// </summary>
        public axCustomMetric()
        {
            InitializeComponent();
        }
        #endregion
        private void Tag_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var tag = sender as TextBlock;
            queryText.SelectedText = queryText.SelectedText + tag.Text;
        }
    }
}
