// Stands in for Telerik UI for WPF (Telerik.Windows.Data); a plain replacement of the filter descriptors
// the grid columns use and of EnumDataSource, which lists an enum's members for binding.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Telerik.Windows.Data
{
    public enum FilterOperator
    {
        IsEqualTo
    }

    /// <summary>The field filter of a column: its first operator/value condition.</summary>
    public class FieldFilterDescriptor
    {
        internal FieldFilterDescriptor(Action changed)
        {
            Filter1 = new OperatorValueFilterDescriptor(changed);
        }

        public OperatorValueFilterDescriptor Filter1 { get; private set; }
    }

    /// <summary>A condition "value OP Value"; it filters once a Value has been given.</summary>
    public class OperatorValueFilterDescriptor
    {
        private readonly Action m_changed;

        private FilterOperator m_operator;

        private object m_value;

        private bool m_isCaseSensitive = true;

        internal OperatorValueFilterDescriptor(Action changed)
        {
            m_changed = changed;
        }

        public FilterOperator Operator
        {
            get { return m_operator; }
            set { m_operator = value; m_changed(); }
        }

        public object Value
        {
            get { return m_value; }
            set { m_value = value; IsActive = true; m_changed(); }
        }

        public bool IsCaseSensitive
        {
            get { return m_isCaseSensitive; }
            set { m_isCaseSensitive = value; m_changed(); }
        }

        internal bool IsActive { get; private set; }

        internal void Reset()
        {
            m_operator = FilterOperator.IsEqualTo;
            m_value = null;
            m_isCaseSensitive = true;
            IsActive = false;
        }

        internal bool Matches(object value)
        {
            if (!IsActive)
            {
                return true;
            }
            // IsEqualTo: text compares as text (case as set), anything else by Equals.
            var text = m_value as string;
            if (text != null && value != null)
            {
                return string.Equals(Convert.ToString(value), text,
                    m_isCaseSensitive ? StringComparison.CurrentCulture : StringComparison.CurrentCultureIgnoreCase);
            }
            return Equals(value, m_value);
        }
    }

    /// <summary>
    /// Lists the members of an enum type in order of value, one EnumMemberViewModel per distinct value:
    /// an alias (a second name of the same value) is left out, the first declared name is listed.
    /// </summary>
    public static class EnumDataSource
    {
        public static IEnumerable<EnumMemberViewModel> FromType<T>()
        {
            Type type = typeof(T);
            if (!type.IsEnum)
            {
                throw new ArgumentException(type.FullName + " is not an enum type.");
            }
            return type.GetFields(BindingFlags.Public | BindingFlags.Static).OrderBy(field => field.MetadataToken)
                .Select(field => new EnumMemberViewModel(field.Name, field.GetValue(null)))
                .GroupBy(member => member.Value).Select(group => group.First())
                .OrderBy(member => member.Value).ToList();
        }
    }

    /// <summary>One member of an enum: its name and its (boxed) value.</summary>
    public class EnumMemberViewModel
    {
        public EnumMemberViewModel(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; private set; }

        public object Value { get; private set; }

        public override string ToString()
        {
            return Name;
        }
    }
}
