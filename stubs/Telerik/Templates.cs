// Stands in for Telerik UI for WPF; a plain replacement. Builds the small control templates the stand-in
// controls use in place of Telerik's themes.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace Telerik.Windows.Controls
{
    internal static class Templates
    {
        private const string Namespaces =
            " xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\"" +
            " xmlns:x=\"http://schemas.microsoft.com/winfx/2006/xaml\"";

        /// <summary>
        /// Parses a template written in WPF XAML; the text is the element that follows the opening tag
        /// of the template.
        /// </summary>
        public static ControlTemplate Control(string targetType, string body)
        {
            var template = (ControlTemplate)XamlReader.Parse(
                "<ControlTemplate" + Namespaces + " TargetType=\"{x:Type " + targetType + "}\">" + body + "</ControlTemplate>");
            // Sealed, so it can serve as a property's default value for every instance.
            template.Seal();
            return template;
        }

        public static ItemsPanelTemplate Panel(string body)
        {
            var template = (ItemsPanelTemplate)XamlReader.Parse("<ItemsPanelTemplate" + Namespaces + ">" + body + "</ItemsPanelTemplate>");
            template.Seal();
            return template;
        }

        /// <summary>
        /// Gives a control its own template, used instead of the theme style of the WPF control it
        /// derives from (no theme style exists for the new style key).
        /// </summary>
        public static void Use(DependencyProperty defaultStyleKeyProperty, System.Type controlType, ControlTemplate template)
        {
            defaultStyleKeyProperty.OverrideMetadata(controlType, new FrameworkPropertyMetadata(controlType));
            System.Windows.Controls.Control.TemplateProperty.OverrideMetadata(controlType, new FrameworkPropertyMetadata(template));
        }
    }
}
