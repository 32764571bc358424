// Stands in for Telerik UI for WPF; a plain replacement. Maps the Telerik XAML namespace onto the CLR
// namespaces whose types the console's XAML names.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.telerik.com/2008/xaml/presentation", "Telerik.Windows.Controls")]
[assembly: XmlnsDefinition("http://schemas.telerik.com/2008/xaml/presentation", "Telerik.Windows.Controls.ChartView")]
