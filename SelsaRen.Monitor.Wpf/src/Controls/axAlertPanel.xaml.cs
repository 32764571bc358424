/*
 * Holds the alerts for a chart's measurements in a dependency property, so they can be set through
 * data binding; the CLR property only wraps GetValue and SetValue.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using SelsaRen.Monitor.Crd.Api.PocoObjects;

namespace SelsaRen.Monitor.Wpf.Controls
{
    /// <summary>
    /// Lists the alerts raised for the measurements of a chart
    /// </summary>
    public partial class axAlertPanel : UserControl
    {
        /// <summary>
        /// The property is registered without metadata, so it is null until a binding or setter
        /// supplies a list.
        /// </summary>
        public static readonly DependencyProperty AlertsForMeasurementsProperty = DependencyProperty.Register(
            "AlertsForMeasurements", typeof(List<MonitorAlertView>), typeof(axAlertPanel));

        public axAlertPanel()
        {
            InitializeComponent();
        }

        public List<MonitorAlertView> AlertsForMeasurements
        {
            get { return (List<MonitorAlertView>)GetValue(AlertsForMeasurementsProperty); }
            set { SetValue(AlertsForMeasurementsProperty, value); }
        }
    }
}
