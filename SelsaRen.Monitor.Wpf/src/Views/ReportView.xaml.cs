using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using SelsaRen.Monitor.Wpf.Helpers;
using Telerik.Windows.Controls;

namespace SelsaRen.Monitor.Wpf.Views
{
    /// <summary>
    /// Interaction logic for ReportView.xaml
    /// </summary>
    public partial class ReportView
    {
        #region Private

        /// <summary>
        /// The last known mouse position
        /// </summary>
        private Point m_prevMousePos = new Point();

        /// <summary>
        /// The report viewer's scroll viewer
        /// </summary>
        private ScrollViewer m_reportViewerScrollviewer = null;

        /// <summary>
        /// The horizontal scrollbar
        /// </summary>
        private ScrollBar m_horizontalScrollbar = null;

        /// <summary>
        /// The vertical scrollbar
        /// </summary>
        private ScrollBar m_verticalScrollbar = null;

        /// <summary>
        /// Indicates if the mouse cursor is within the report viewer
        /// </summary>
        private bool m_mouseWithinReportContainer = false;
        #endregion

        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        public ReportView()
        {
            InitializeComponent();
        }

        #endregion

        #region Event handling

        /// <summary>
        /// Handles Unloaded event
        /// </summary>
        /// <param name="sender">Object that has raised the event</param>
        /// <param name="e">Event arguments</param>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Bindings on this control are released when it leaves the visual tree.
            BindingOperations.ClearAllBindings(this);
        }

        #endregion

        #region Permanent minimize button in report editor (all buttons in report editor actually)
        /// <summary>
        /// Marks mouse up events as handled unless they originate from a button
        /// </summary>
        /// <param name="sender">Object that has raised the event</param>
        /// <param name="e">Event arguments</param>
        private void RootElement_OnPreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            //Cancel event from "reaching" report viewer element since we don't want it to react to clicking our controls
            if (!(e.OriginalSource is RadButton))
            {
                // Only presses on Telerik buttons reach the report viewer; every other mouse up
                // inside the container stops here.
                e.Handled = true;
            }
        }
        #endregion

        #region Report viewer operations

        #region Zoom by Ctrl + Mouse wheel
        /// <summary>
        /// Handles MouseWheel event
        /// </summary>
        /// <param name="sender">Object that has raised the event</param>
        /// <param name="e">Event arguments</param>
        private void OnReportPreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            //Zoom is triggered by Ctrl + Mouse wheel
            if ((Keyboard.IsKeyDown(Key.LeftCtrl)) || (Keyboard.IsKeyDown(Key.RightCtrl)))
            {
                // Marking the wheel event handled keeps the scroll viewer from also scrolling
                // while Ctrl is held.
                e.Handled = true;

                // A zero delta counts as a zoom out.
                if (e.Delta > 0)
                {
                    if (reportViewer1.ZoomPercent < 500)
                    {
                        // Growing by 10% truncates toward zero, so 100 becomes 110 and 480 becomes
                        // 528; the 500 cap is applied only on the next wheel step, so the zoom can
                        // briefly exceed 500.
                        reportViewer1.ZoomPercent = (int)(1.1 * reportViewer1.ZoomPercent);
                    }
                    else
                    {
                        reportViewer1.ZoomPercent = 500;
                    }
                }
                else
                {
                    if (reportViewer1.ZoomPercent > 10)
                    {
                        // Shrinking by 10% truncates, so 11 becomes 9; the value can drop below 10
                        // and is raised back to 10 on the next downward step.
                        reportViewer1.ZoomPercent = (int)(0.9 * reportViewer1.ZoomPercent);
                    }
                    else
                    {
                        reportViewer1.ZoomPercent = 10;
                    }
                }
            }
        }
        #endregion

        #region Drag-n-Scroll
        /// <summary>
        /// Handles MouseMove event
        /// </summary>
        /// <param name="sender">Object that has raised the event</param>
        /// <param name="e">Event arguments</param>
        private void OnReportMouseMove(object sender, MouseEventArgs e)
        {
            // The drag flag is set only on a mouse down outside the scrollbars, so dragging a
            // scrollbar thumb does not also scroll by hand here.
            if ((m_mouseWithinReportContainer) && (e.LeftButton == MouseButtonState.Pressed))
            {
                Point currentMousePos = e.GetPosition(reportViewer1);
                double yChange = currentMousePos.Y - m_prevMousePos.Y;
                double xChange = currentMousePos.X - m_prevMousePos.X;

                //Store last known mouse cursor location since each time has to be tracked
                m_prevMousePos = currentMousePos;

                // Subtracting the mouse movement moves the content along with the cursor, so
                // dragging down by 20 units lowers the vertical offset by 20.
                m_reportViewerScrollviewer.ScrollToVerticalOffset(m_reportViewerScrollviewer.ContentVerticalOffset - yChange);
                m_reportViewerScrollviewer.ScrollToHorizontalOffset(m_reportViewerScrollviewer.ContentHorizontalOffset - xChange);
            }
        }

        /// <summary>
        /// Handles PreviewMouseDown event
        /// </summary>
        /// <param name="sender">Object that has raised the event</param>
        /// <param name="e">Event arguments</param>
        private void OnReportPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // If the scrollbars were not found, the parent checks receive null for them, and the
            // click is counted as inside the scrolling region only as far as the helper allows.
            var source = e.OriginalSource as DependencyObject;

            //Determine if mouse click happens within scrolling region
            m_mouseWithinReportContainer = !WpfHelpers.ChildHasGivenParent(source, m_verticalScrollbar) && !WpfHelpers.ChildHasGivenParent(source, m_horizontalScrollbar);

            //Only perform Drag-n-Scroll if mouse click happens within scrolling region
            if (m_mouseWithinReportContainer)
            {
                //Store last known mouse cursor location since each time has to be tracked
                m_prevMousePos = e.GetPosition(reportViewer1);

                // Handling the press stops the report viewer from treating the drag start as its
                // own click.
                e.Handled = true;
            }
        }

        /// <summary>
        /// Delegate method called each time the report viewer finishes rendering a report
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event arguments</param>
        private void ReportViewer1_OnRenderingEnd(object sender, EventArgs e)
        {
            //Intention here is to find the scrollviewer control inside the report viewer once and once only, if it wasn't found yet
            if (m_reportViewerScrollviewer == null)
            {
                //Find report's scroll viewer in order to implement Drag-n-Scroll and zoom
                m_reportViewerScrollviewer = WpfHelpers.FindChild<ScrollViewer>(reportViewer1, "PageScrollViewer");

                // When the scroll viewer is not found, drag scrolling and wheel zoom stay
                // unhooked, and the lookup runs again after the next render.
                if (m_reportViewerScrollviewer != null)
                {
                    //Vertical scrollbar
                    m_verticalScrollbar = WpfHelpers.FindChild<ScrollBar>(m_reportViewerScrollviewer, "PART_VerticalScrollBar");

                    //Horizontal scrollbar
                    m_horizontalScrollbar = WpfHelpers.FindChild<ScrollBar>(m_reportViewerScrollviewer, "PART_HorizontalScrollBar");

                    // These handlers are attached only once because the scroll viewer field is set
                    // only once; clearing that field without detaching them would add them again.
                    m_reportViewerScrollviewer.PreviewMouseDown += OnReportPreviewMouseDown;
                    m_reportViewerScrollviewer.MouseMove += OnReportMouseMove;
                    m_reportViewerScrollviewer.PreviewMouseWheel += OnReportPreviewMouseWheel;
                }
            }
        }
        #endregion

        #endregion

    }
}
