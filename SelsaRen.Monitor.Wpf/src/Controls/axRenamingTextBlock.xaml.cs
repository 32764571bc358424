using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SelsaRen.Monitor.Wpf.Controls
{
    /// <summary>
    /// Represents a user control used to rename tags
    /// </summary>
    public partial class axRenamingTextBlock : UserControl
    {
        /// <summary>
        /// Holds the text captured when edit mode was last switched on. Escape, or committing an
        /// empty name, restores it.
        /// </summary>
        private string _oldText;

        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text",
            typeof(string), typeof(axRenamingTextBlock), new PropertyMetadata(""));

        /// <summary>
        /// Gets or sets text property
        /// </summary>
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        /// <summary>
        /// Gets an old text before renaming
        /// </summary>
        public string OldText
        {
            get { return _oldText; }
        }

        /// <summary>
        /// Represents a dependency property that is used to define whether user has initiated a renaming process or not
        /// </summary>
        public static readonly DependencyProperty IsInEditModeProperty = DependencyProperty.Register("IsInEditMode",
            typeof(bool), typeof(axRenamingTextBlock), new PropertyMetadata(false));

        /// <summary>
        /// Gets or sets a bolean value that defines whether user has initilized a renaming process or not
        /// </summary>
        public bool IsInEditMode
        {
            get { return (bool) GetValue(IsInEditModeProperty); }
            set
            {
                // The snapshot is taken only through this CLR setter. A binding or style that sets
                // IsInEditModeProperty directly bypasses it and leaves _oldText stale or null.
                if (value == true)
                {
                    _oldText = this.Text;
                }
                SetValue(IsInEditModeProperty, value);
            }
        }

        /// <summary>
        /// Represents a dependency property that define format of the text to be displayed
        /// </summary>
        public static readonly DependencyProperty TextFormatProperty = DependencyProperty.Register("TextFormat",
            typeof(string), typeof(axRenamingTextBlock), new PropertyMetadata("{0}"));

        /// <summary>
        /// Gets or sets a text format property
        /// </summary>
        public string TextFormat
        {
            get { return (string) GetValue(TextFormatProperty); }
            set
            {
                // An empty format falls back to "{0}" so that FormattedText shows Text unchanged.
                // A null format is not replaced, and string.Format then throws.
                if (value == "")
                    value = "{0}";
                SetValue(TextFormatProperty, value);
            }
        }

        /// <summary>
        /// Gets a formatted text depending on the TextFormatProperty value
        /// </summary>
        public string FormattedText
        {
            // For example, TextFormat "Tag: {0}" with Text "cpu" gives "Tag: cpu". This is not a
            // dependency property, so bindings are not told when Text or TextFormat changes.
            get { return string.Format(TextFormat, Text); }

        }

        /// <summary>
        /// Represents a dependency property that indicates whether text should be wrapped or not
        /// </summary>
        public static readonly DependencyProperty WrapProperty = DependencyProperty.Register("Wrap",
            typeof(TextWrapping), typeof(axRenamingTextBlock), new PropertyMetadata(TextWrapping.Wrap));

        /// <summary>
        /// Gets or sets a wrap property value
        /// </summary>
        public TextWrapping Wrap
        {
            get { return (TextWrapping)GetValue(WrapProperty); }
            set { SetValue(WrapProperty, value); }
        }
        
        /// <summary>
        /// Represents a dependency property that indicates a calculated with of a bounded text block with
        /// a tag data template
        /// </summary>
        public static readonly DependencyProperty CalculatedWidthProperty = DependencyProperty.Register("CalculatedWidth",
        typeof(double), typeof(axRenamingTextBlock), new PropertyMetadata(70.0));

        /// <summary>
        /// Gets or sets a calculated width of a tag
        /// </summary>
        public double CalculatedWidth
        {
            get { return (double)GetValue(CalculatedWidthProperty); }
            set { SetValue(CalculatedWidthProperty, value); }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public axRenamingTextBlock()
        {
            InitializeComponent();

            //Setting the mainControl Focusable to true needs to be done in code-behind
            this.Focusable = true;
            //Setting the mainControl FocusVisualStyle to null needs to be done in code-behind
            this.FocusVisualStyle = null;
        }

        /// <summary>
        /// Gets called when the text box is loaded
        /// </summary>
        private void TextBox_Loaded(object sender, RoutedEventArgs e)
        {
            TextBox textBox = sender as TextBox;
            // The TextBox is created each time the edit template is applied, so this runs on every
            // entry into edit mode. Focusing it lets LostFocus end editing later, and selecting
            // all lets typing replace the old name.
            textBox.Focus();
            textBox.SelectAll();
        }

        /// <summary>
        /// It is triggered when text box looses the focus
        /// </summary>
		private void TextBox_LostFocus(object sender, RoutedEventArgs e)
		{
			// The binding updates Text on every keystroke, so clearing the box has already emptied
			// Text. An empty name is reverted to the snapshot rather than kept.
			if(Text == "")
			{
				Text = _oldText;
			}
			IsInEditMode = false;
		}

        /// <summary>
        /// Gets called when a key is pressed while text box is focused on
        /// </summary>
		private void TextBox_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Return)
			{
				if (Text == "")
				{
					Text = _oldText;
				}
				IsInEditMode = false;
				// Marking the key handled stops Enter from also reaching parent elements.
				e.Handled = true;
			}
			else if (e.Key == Key.Escape)
			{
				IsInEditMode = false;
				// Escape discards every typed change, including a non-empty one, by restoring the
				// snapshot.
				Text = _oldText;
				e.Handled = true;
			}

		}
    }
}
