using SelsaRen.Monitor.Wpf.Helpers;
using SelsaRen.Monitor.Wpf.ViewModels;
using SelsaRen.Monitor.Wpf.Views.Data;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Telerik.Windows.Controls;

namespace SelsaRen.Monitor.Wpf.Controls
{
    public partial class axAlertLink : UserControl
    {
        #region Depedency property for alert link text

        /// <summary>
        /// Gets or sets text property.
        /// </summary>
        public string Text
        {
            get
            {
                return (string)GetValue(TextProperty);
            }

            set
            {
                SetValue(TextProperty, value);
            }
        }

        /// <summary>
        /// Identifies the Text dependency property.
        /// </summary>
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
            "Text", typeof(string), typeof(axAlertLink), new PropertyMetadata(""));

        #endregion

        #region Depedency property for image

        /// <summary>
        /// Gets or sets image alert property.
        /// </summary>
        public string Image
        {
            get
            {
                return GetValue(ImageProperty) as string;
            }

            set
            {
                SetValue(ImageProperty, value);
            }
        }

        /// <summary>
        /// Identifies the Image dependency property.
        /// </summary>
        public static readonly DependencyProperty ImageProperty = DependencyProperty.Register(
                "Image", typeof(string), typeof(axAlertLink), new PropertyMetadata(null));

        #endregion

        #region Depedency property for server name

        /// <summary>
        /// Gets or sets server name property.
        /// </summary>
        public string ServerName
        {
            get
            {
                return GetValue(ServerNameProperty) as string;
            }

            set
            {
                SetValue(ServerNameProperty, value);
            }
        }

        /// <summary>
        /// Identifies the ServerName dependency property.
        /// </summary>
        public static readonly DependencyProperty ServerNameProperty = DependencyProperty.Register(
                "ServerName", typeof(string), typeof(axAlertLink), new PropertyMetadata(""));

        #endregion

        /// <summary>
        /// List of servers from tree
        /// </summary>
        private List<ServerHierarchyItem> m_serversList = new List<ServerHierarchyItem>();

        /// <summary>
        /// Initializes a new instance of the axAlertLink class.
        /// </summary>
        public axAlertLink()
        {
            InitializeComponent();

            // The XAML binds Image, Text and ServerName relative to the DataContext, so the grid
            // is pointed at this control and not at whatever DataContext the host passes down.
            alertLink.DataContext = this;  
        }

        /// <summary>
        /// Handles mouse enter event. 
        /// </summary>
        /// <param name="sender">Object sender</param>
        /// <param name="e">Event arguments</param>
        private void UserControl_MouseEnter(object sender, MouseEventArgs e)
        {
            // If label control is not defined or if it is empty do nothing
            if (lblAlert == null || lblAlert.Content == null)
            {
                return;
            }

            // If it is not alert link and alert link has image shield do nothing
            if(imgCommandIcon.Source != null)
            {
                // Only the three shield icons mark an alert link. Any other non-null icon makes
                // the control inert for hover, so the enter and leave handlers must keep the same
                // list or the cursor and underline can stick.
                if (!((BitmapFrame)imgCommandIcon.Source).Decoder.ToString().EndsWith("Shield_High.png") &&
                    !((BitmapFrame)imgCommandIcon.Source).Decoder.ToString().EndsWith("Shield_Medium.png")&&
                    !((BitmapFrame)imgCommandIcon.Source).Decoder.ToString().EndsWith("Shield_Low.png"))
                {
                    return;
                }
            }

            // If label content isn`t empty or zero, show the link as clickable
            // else if it is command icon show the hand cursor over the icon
            if (!string.IsNullOrEmpty(lblAlert.Content.ToString()) && !lblAlert.Content.ToString().StartsWith("0"))
            {
                this.alertLink.Cursor = Cursors.Hand;
                // The label renders its string content through a generated TextBlock, and the
                // underline is applied to that TextBlock. First() throws if there is none, so the
                // null check never guards anything.
                if (lblAlert.ChildrenOfType<TextBlock>().First() != null)
                {
                    var textBlock = lblAlert.ChildrenOfType<TextBlock>().First();
                    textBlock.TextDecorations = TextDecorations.Underline;
                }
            }
            else if(string.IsNullOrEmpty(lblAlert.Content.ToString()))
            {
                this.imgCommandIcon.Cursor = Cursors.Hand;
            }
        }

        /// <summary>
        /// Handles mouse leave
        /// </summary>
        /// <param name="sender">Object sender</param>
        /// <param name="e">Event parameters</param>
        private void UserControl_MouseLeave(object sender, MouseEventArgs e)
        {
            // If label control is not defined or if it is empty do nothing
            if (lblAlert == null || lblAlert.Content == null)
            {
                return;
            }

            // If it is not alert link and alert link has image shield do nothing
            if (imgCommandIcon.Source != null)
            {
                if (!((BitmapFrame)imgCommandIcon.Source).Decoder.ToString().EndsWith("Shield_High.png") &&
                    !((BitmapFrame)imgCommandIcon.Source).Decoder.ToString().EndsWith("Shield_Medium.png") &&
                    !((BitmapFrame)imgCommandIcon.Source).Decoder.ToString().EndsWith("Shield_Low.png"))
                {
                    return;
                }
            }

            // If label content isn`t empty or zero, restore the link look
            // else if it is command icon restore the icon cursor
            if (!string.IsNullOrEmpty(lblAlert.Content.ToString()) && !lblAlert.Content.ToString().StartsWith("0"))
            {
                this.alertLink.Cursor = Cursors.Arrow;
                if (lblAlert.ChildrenOfType<TextBlock>().First() != null)
                {
                    var textBlock = lblAlert.ChildrenOfType<TextBlock>().First();
                    // An empty collection clears the underline.
                    textBlock.TextDecorations = new TextDecorationCollection();
                }
            }
            else if (string.IsNullOrEmpty(lblAlert.Content.ToString()))
            {
                this.imgCommandIcon.Cursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// Handles mouse left button up
        /// </summary>
        /// <param name="sender">Object sender</param>
        /// <param name="e">Event arguments</param>
        private void UserControl_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // If label control is not defined or if it is empty do nothing
            if (lblAlert == null || lblAlert.Content == null)
            {
                return;
            }

            // If it is not alert link and alert link has image shield do nothing
            if (imgCommandIcon.Source != null)
            {
                if (!((BitmapFrame)imgCommandIcon.Source).Decoder.ToString().EndsWith("Shield_High.png") &&
                    !((BitmapFrame)imgCommandIcon.Source).Decoder.ToString().EndsWith("Shield_Medium.png") &&
                    !((BitmapFrame)imgCommandIcon.Source).Decoder.ToString().EndsWith("Shield_Low.png"))
                {
                    return;
                }
            }

            // App.MainWindow is used only in the named server branch, to reach the server tree.
            var mainWindow = App.MainWindow;

            // If label content isn`t zero, redirect to Alert viewer
            if (!lblAlert.Content.ToString().StartsWith("0"))
            {
                // If user clicked on alert link under server group scope then server name is empty
                // otherwise server name has value
                if (this.ServerName == string.Empty)
                {
                    ViewModelLocator.Main.IsReviewAlertsItemSelected = true;
                }
                else
                {
                    // Parse all tree servers, afresh on each click
                    // Assume that first item from tree is default group
                    m_serversList.Clear();
                    ExtractServersList(((mainWindow.trVwServers.Items[0] as GroupHierarchyItem).ChildItems));

                    // Set selected item to be the server where alert is 
                    mainWindow.trVwServers.SelectedItem
                        = m_serversList.Where(server => server.Header == ServerName).FirstOrDefault();

                    // Set IsReviewAlertsItemSelected to true to avoid redirection to some other window insted of alert link window
                    ViewModelLocator.Main.IsReviewAlertsItemSelected = true;
                }
            }
        }

        /// <summary>
        /// Extracts collection of server items from ther root hierichy item
        /// </summary>
        /// <param name="hierarchy">Root hierarchy item</param>
        public void ExtractServersList(ThreadSafeObservableCollection<HierarchyItem> hierarchy)
        {
            // Walks the tree depth first and collects every ServerHierarchyItem at any level, in
            // visiting order. A server can also have children, and those children are walked too.
            if (hierarchy.Count != 0)
            {
                foreach (var item in hierarchy)
                {
                    var server = item as ServerHierarchyItem;

                    if (server != null)
                    {
                        // Add server items to the list
                        m_serversList.Add(item as ServerHierarchyItem);
                    }

                    if (item.ChildItems.Count != 0)
                    {
                        ExtractServersList(item.ChildItems);
                    }
                }
            }
        }
    }
}
