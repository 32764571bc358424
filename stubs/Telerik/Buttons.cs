// Stands in for Telerik UI for WPF; a plain replacement of its buttons and menus: RadButton on Button,
// RadToggleButton on ToggleButton, RadDropDownButton on Button opening its drop-down content,
// RadContextMenu on ContextMenu (with its attached ContextMenu property), RadMenuItem on MenuItem.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Telerik.Windows.Controls
{
    public class RadButton : Button
    {
    }

    public class RadToggleButton : ToggleButton
    {
    }

    /// <summary>A button that opens its DropDownContent below itself when clicked.</summary>
    public class RadDropDownButton : RadButton
    {
        public static readonly RoutedEvent DropDownOpeningEvent = EventManager.RegisterRoutedEvent(
            "DropDownOpening", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(RadDropDownButton));

        public static readonly DependencyProperty DropDownContentProperty = DependencyProperty.Register(
            "DropDownContent", typeof(object), typeof(RadDropDownButton), new FrameworkPropertyMetadata(null));

        private Popup m_popup;

        public event RoutedEventHandler DropDownOpening
        {
            add { AddHandler(DropDownOpeningEvent, value); }
            remove { RemoveHandler(DropDownOpeningEvent, value); }
        }

        public object DropDownContent
        {
            get { return GetValue(DropDownContentProperty); }
            set { SetValue(DropDownContentProperty, value); }
        }

        protected override void OnClick()
        {
            base.OnClick();
            RaiseEvent(new RoutedEventArgs(DropDownOpeningEvent, this));

            // A context menu opens as its own popup; other content is shown in a popup made for it.
            var menu = DropDownContent as ContextMenu;
            if (menu != null)
            {
                menu.PlacementTarget = this;
                menu.Placement = PlacementMode.Bottom;
                menu.IsOpen = true;
            }
            else if (DropDownContent != null)
            {
                if (m_popup == null)
                {
                    m_popup = new Popup { PlacementTarget = this, Placement = PlacementMode.Bottom, StaysOpen = false };
                }
                m_popup.Child = DropDownContent as UIElement ?? new ContentControl { Content = DropDownContent };
                m_popup.IsOpen = true;
            }
        }
    }

    public class RadContextMenu : ContextMenu
    {
        /// <summary>The context menu of an element; setting it sets the element's ContextMenu.</summary>
        public static readonly new DependencyProperty ContextMenuProperty = DependencyProperty.RegisterAttached(
            "ContextMenu", typeof(RadContextMenu), typeof(RadContextMenu), new PropertyMetadata(null, OnContextMenuChanged));

        public static RadContextMenu GetContextMenu(DependencyObject element)
        {
            return (RadContextMenu)element.GetValue(ContextMenuProperty);
        }

        public static void SetContextMenu(DependencyObject element, RadContextMenu value)
        {
            element.SetValue(ContextMenuProperty, value);
        }

        private static void OnContextMenuChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var element = d as FrameworkElement;
            if (element != null)
            {
                element.ContextMenu = (ContextMenu)e.NewValue;
            }
        }
    }

    public class RadMenuItem : MenuItem
    {
    }
}
