// Stands in for Telerik UI for WPF; a plain replacement of its input and list controls: RadComboBox on
// ComboBox, RadListBox on ListBox (with the selection helper its subclasses use), Label on Label, and
// RadDateTimePicker, a DatePicker plus a time box whose SelectedValue joins the two.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Telerik.Windows.Controls.Primitives;

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// This stub has only the plain WPF ComboBox behaviour; none of the Telerik control's own
    /// members, such as IsFilteringEnabled or TextSearchMode, exist here.
    /// </summary>
    public class RadComboBox : ComboBox
    {
    }

    public class RadComboBoxItem : ComboBoxItem
    {
    }

    public class Label : System.Windows.Controls.Label
    {
    }

    public class RadListBox : ListBox
    {
        private SelectionHelper m_selectionHelper;

        /// <summary>Selects or clears items of this list box on behalf of subclasses.</summary>
        protected SelectionHelper SelectionHelper
        {
            get { return m_selectionHelper ?? (m_selectionHelper = new SelectionHelper(this)); }
        }
    }

    public enum DateTimePickerFormat
    {
        Long,
        Short
    }

    /// <summary>
    /// Picks a date (in a DatePicker) and a time of day (in a text box, as hh:mm:ss). SelectedValue is
    /// the date plus the time; SelectionChanged is raised whenever it changes.
    /// </summary>
    public class RadDateTimePicker : Control
    {
        public static readonly DependencyProperty SelectedDateProperty = DependencyProperty.Register(
            "SelectedDate", typeof(DateTime?), typeof(RadDateTimePicker),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnPartChanged));

        public static readonly DependencyProperty SelectedTimeProperty = DependencyProperty.Register(
            "SelectedTime", typeof(TimeSpan?), typeof(RadDateTimePicker),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnPartChanged));

        public static readonly DependencyProperty SelectedValueProperty = DependencyProperty.Register(
            "SelectedValue", typeof(DateTime?), typeof(RadDateTimePicker),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSelectedValueChanged));

        public static readonly DependencyProperty DisplayDateStartProperty = DependencyProperty.Register(
            "DisplayDateStart", typeof(DateTime?), typeof(RadDateTimePicker), new FrameworkPropertyMetadata(null));

        public static readonly DependencyProperty DisplayFormatProperty = DependencyProperty.Register(
            "DisplayFormat", typeof(DateTimePickerFormat), typeof(RadDateTimePicker), new FrameworkPropertyMetadata(DateTimePickerFormat.Long));

        /// <summary>Set while SelectedValue is being split into its date and time parts.</summary>
        private bool m_splitting;

        static RadDateTimePicker()
        {
            // The template is a WPF DatePicker beside a separate time text box. The Telerik picker
            // instead reads the date and time typed into one box, and its drop-down offers both a
            // calendar and a clock.
            Templates.Use(DefaultStyleKeyProperty, typeof(RadDateTimePicker), Templates.Control("Control",
                "<StackPanel Orientation=\"Horizontal\">" +
                "<DatePicker x:Name=\"PART_Date\" MinWidth=\"110\" />" +
                "<TextBox x:Name=\"PART_Time\" MinWidth=\"60\" VerticalContentAlignment=\"Center\" />" +
                "</StackPanel>"));
        }

        public event SelectionChangedEventHandler SelectionChanged;

        public DateTime? SelectedDate
        {
            get { return (DateTime?)GetValue(SelectedDateProperty); }
            set { SetValue(SelectedDateProperty, value); }
        }

        public TimeSpan? SelectedTime
        {
            get { return (TimeSpan?)GetValue(SelectedTimeProperty); }
            set { SetValue(SelectedTimeProperty, value); }
        }

        public DateTime? SelectedValue
        {
            get { return (DateTime?)GetValue(SelectedValueProperty); }
            set { SetValue(SelectedValueProperty, value); }
        }

        /// <summary>The first date the calendar offers.</summary>
        public DateTime? DisplayDateStart
        {
            get { return (DateTime?)GetValue(DisplayDateStartProperty); }
            set { SetValue(DisplayDateStartProperty, value); }
        }

        public DateTimePickerFormat DisplayFormat
        {
            get { return (DateTimePickerFormat)GetValue(DisplayFormatProperty); }
            set { SetValue(DisplayFormatProperty, value); }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            var datePicker = GetTemplateChild("PART_Date") as DatePicker;
            if (datePicker != null)
            {
                datePicker.SetBinding(DatePicker.SelectedDateProperty, new Binding("SelectedDate") { Source = this, Mode = BindingMode.TwoWay });
                datePicker.SetBinding(DatePicker.DisplayDateStartProperty, new Binding("DisplayDateStart") { Source = this });
                // DisplayFormat reaches only the date part here, through FormatConverter. The time
                // box keeps the hh:mm:ss text of TimeConverter whatever the format is.
                datePicker.SetBinding(DatePicker.SelectedDateFormatProperty, new Binding("DisplayFormat") { Source = this, Converter = new FormatConverter() });
            }
            var timeBox = GetTemplateChild("PART_Time") as TextBox;
            if (timeBox != null)
            {
                timeBox.SetBinding(TextBox.TextProperty, new Binding("SelectedTime")
                {
                    Source = this,
                    Mode = BindingMode.TwoWay,
                    UpdateSourceTrigger = UpdateSourceTrigger.LostFocus,
                    Converter = new TimeConverter()
                });
            }
        }

        private static void OnPartChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var picker = (RadDateTimePicker)d;
            if (!picker.m_splitting)
            {
                DateTime? date = picker.SelectedDate;
                TimeSpan? time = picker.SelectedTime;
                picker.SelectedValue = date.HasValue ? date.Value.Date + (time ?? TimeSpan.Zero) : (DateTime?)null;
            }
        }

        private static void OnSelectedValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var picker = (RadDateTimePicker)d;
            var value = (DateTime?)e.NewValue;

            picker.m_splitting = true;
            try
            {
                picker.SelectedDate = value.HasValue ? value.Value.Date : (DateTime?)null;
                picker.SelectedTime = value.HasValue ? value.Value.TimeOfDay : (TimeSpan?)null;
            }
            finally
            {
                picker.m_splitting = false;
            }

            SelectionChangedEventHandler handler = picker.SelectionChanged;
            if (handler != null)
            {
                IList removed = e.OldValue == null ? new object[0] : new[] { e.OldValue };
                IList added = e.NewValue == null ? new object[0] : new[] { e.NewValue };
                handler(picker, new SelectionChangedEventArgs(System.Windows.Controls.Primitives.Selector.SelectionChangedEvent, removed, added)
                {
                    Source = picker
                });
            }
        }

        private class FormatConverter : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                return (DateTimePickerFormat)value == DateTimePickerFormat.Short ? DatePickerFormat.Short : DatePickerFormat.Long;
            }

            public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>Shows a time of day as hh:mm:ss and reads it back; text that is no time is refused.</summary>
        private class TimeConverter : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                return value == null ? string.Empty : ((TimeSpan)value).ToString(@"hh\:mm\:ss", culture);
            }

            public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                TimeSpan time;
                string text = (string)value;
                if (string.IsNullOrWhiteSpace(text))
                {
                    return null;
                }
                return TimeSpan.TryParse(text, culture, out time) && time >= TimeSpan.Zero && time < TimeSpan.FromDays(1)
                    ? (object)time
                    : DependencyProperty.UnsetValue;
            }
        }
    }
}

namespace Telerik.Windows.Controls.Primitives
{
    /// <summary>Selects a list of items in a list box, or clears its selection.</summary>
    public class SelectionHelper
    {
        private readonly ListBox m_listBox;

        internal SelectionHelper(ListBox listBox)
        {
            m_listBox = listBox;
        }

        public void SelectItems(IList items)
        {
            // Copied first: the list may be the list box's own SelectedItems.
            List<object> toSelect = items.Cast<object>().ToList();
            if (m_listBox.SelectionMode == SelectionMode.Single)
            {
                m_listBox.SelectedItem = toSelect.FirstOrDefault();
                return;
            }
            m_listBox.SelectedItems.Clear();
            foreach (object item in toSelect)
            {
                m_listBox.SelectedItems.Add(item);
            }
        }

        public void ClearSelection()
        {
            m_listBox.UnselectAll();
        }
    }
}
