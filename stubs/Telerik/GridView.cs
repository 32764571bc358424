// Stands in for Telerik UI for WPF; a plain replacement of RadGridView on WPF's DataGrid: its columns
// (GridViewDataColumn, GridViewCheckBoxColumn bound through DataMemberBinding), per-column equality
// filters applied to the grid's items view, and the AddingNewDataItem event, which can supply the new
// object or cancel the grid's own new row.
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Telerik.Windows.Controls.GridView;
using Telerik.Windows.Data;

namespace Telerik.Windows.Controls
{
    public class RadGridView : DataGrid
    {
        private readonly GridViewColumnCollection m_columns;

        public RadGridView()
        {
            m_columns = new GridViewColumnCollection(this);
        }

        /// <summary>
        /// Raised before the grid adds a row of its own. Handlers may give the object to add
        /// (NewObject) or cancel the grid's new row (Cancel).
        /// </summary>
        public event EventHandler<GridViewAddingNewEventArgs> AddingNewDataItem;

        /// <summary>The declared columns, in order.</summary>
        public new GridViewColumnCollection Columns
        {
            get { return m_columns; }
        }

        internal ObservableCollection<DataGridColumn> GridColumns
        {
            get { return base.Columns; }
        }

        protected override void OnAddingNewItem(AddingNewItemEventArgs e)
        {
            base.OnAddingNewItem(e);

            var args = new GridViewAddingNewEventArgs(this);
            EventHandler<GridViewAddingNewEventArgs> handler = AddingNewDataItem;
            if (handler != null)
            {
                handler(this, args);
            }

            if (args.Cancel)
            {
                // The grid is in the middle of starting its new row; once that is done the row is
                // dropped again and the selection the handler made is restored.
                object selected = SelectedItem;
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    CancelEdit(DataGridEditingUnit.Row);
                    SelectedItem = selected;
                }));
            }
            else if (args.NewObject != null)
            {
                e.NewItem = args.NewObject;
            }
        }

        /// <summary>Shows only the items that pass every column's active filter.</summary>
        internal void ApplyFilters()
        {
            GridViewColumn[] filtered = m_columns.Where(c => c.HasActiveFilter).ToArray();
            CommitEdit(DataGridEditingUnit.Row, true);
            Items.Filter = filtered.Length == 0 ? null : (Predicate<object>)(item => filtered.All(c => c.PassesFilter(item)));
        }
    }

    /// <summary>The columns of a RadGridView; kept in step with the DataGrid's own columns.</summary>
    public class GridViewColumnCollection : Collection<GridViewColumn>
    {
        private readonly RadGridView m_grid;

        internal GridViewColumnCollection(RadGridView grid)
        {
            m_grid = grid;
        }

        protected override void InsertItem(int index, GridViewColumn item)
        {
            base.InsertItem(index, item);
            item.Owner = m_grid;
            m_grid.GridColumns.Insert(Math.Min(index, m_grid.GridColumns.Count), item);
        }

        protected override void SetItem(int index, GridViewColumn item)
        {
            GridViewColumn old = this[index];
            base.SetItem(index, item);
            item.Owner = m_grid;
            int gridIndex = m_grid.GridColumns.IndexOf(old);
            if (gridIndex >= 0)
            {
                m_grid.GridColumns[gridIndex] = item;
            }
            else
            {
                m_grid.GridColumns.Add(item);
            }
        }

        protected override void RemoveItem(int index)
        {
            GridViewColumn old = this[index];
            base.RemoveItem(index);
            m_grid.GridColumns.Remove(old);
        }

        protected override void ClearItems()
        {
            foreach (GridViewColumn column in this)
            {
                m_grid.GridColumns.Remove(column);
            }
            base.ClearItems();
        }
    }

    /// <summary>A bound grid column with an equality filter on its bound value.</summary>
    public abstract class GridViewColumn : DataGridBoundColumn
    {
        private readonly ColumnFilterDescriptor m_filter;

        protected GridViewColumn()
        {
            m_filter = new ColumnFilterDescriptor(this);
        }

        public IColumnFilterDescriptor ColumnFilterDescriptor
        {
            get { return m_filter; }
        }

        internal RadGridView Owner { get; set; }

        internal bool HasActiveFilter
        {
            get { return m_filter.FieldFilter.Filter1.IsActive; }
        }

        /// <summary>Removes this column's filter.</summary>
        public void ClearFilters()
        {
            m_filter.FieldFilter.Filter1.Reset();
            OnFilterChanged();
        }

        internal void OnFilterChanged()
        {
            if (Owner != null)
            {
                Owner.ApplyFilters();
            }
        }

        internal bool PassesFilter(object item)
        {
            var binding = Binding as Binding;
            object value = item;
            if (binding != null && binding.Path != null && !string.IsNullOrEmpty(binding.Path.Path))
            {
                foreach (string name in binding.Path.Path.Split('.'))
                {
                    if (value == null)
                    {
                        break;
                    }
                    PropertyDescriptor property = TypeDescriptor.GetProperties(value)[name];
                    value = property == null ? null : property.GetValue(value);
                }
            }
            return m_filter.FieldFilter.Filter1.Matches(value);
        }
    }

    public class GridViewDataColumn : GridViewColumn
    {
        /// <summary>The binding from a row's item to this column's value.</summary>
        public Binding DataMemberBinding
        {
            get { return Binding as Binding; }
            set { Binding = value; }
        }

        protected override FrameworkElement GenerateElement(DataGridCell cell, object dataItem)
        {
            var text = new TextBlock { Margin = new Thickness(2, 0, 2, 0), VerticalAlignment = VerticalAlignment.Center };
            ApplyBinding(text, TextBlock.TextProperty);
            return text;
        }

        protected override FrameworkElement GenerateEditingElement(DataGridCell cell, object dataItem)
        {
            var text = new TextBox { BorderThickness = new Thickness(0) };
            ApplyBinding(text, TextBox.TextProperty);
            return text;
        }

        protected void ApplyBinding(DependencyObject target, DependencyProperty property)
        {
            if (Binding != null)
            {
                BindingOperations.SetBinding(target, property, Binding);
            }
            else
            {
                BindingOperations.ClearBinding(target, property);
            }
        }
    }

    public class GridViewCheckBoxColumn : GridViewDataColumn
    {
        protected override FrameworkElement GenerateElement(DataGridCell cell, object dataItem)
        {
            var check = new CheckBox { IsHitTestVisible = false, Focusable = false, HorizontalAlignment = HorizontalAlignment.Center };
            ApplyBinding(check, ToggleButtonIsChecked);
            return check;
        }

        protected override FrameworkElement GenerateEditingElement(DataGridCell cell, object dataItem)
        {
            var check = new CheckBox { HorizontalAlignment = HorizontalAlignment.Center };
            ApplyBinding(check, ToggleButtonIsChecked);
            return check;
        }

        private static DependencyProperty ToggleButtonIsChecked
        {
            get { return System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty; }
        }
    }
}

namespace Telerik.Windows.Controls.GridView
{
    /// <summary>The filter of one grid column.</summary>
    public interface IColumnFilterDescriptor
    {
        FieldFilterDescriptor FieldFilter { get; }

        /// <summary>Holds back re-filtering while the filter is being changed.</summary>
        void SuspendNotifications();

        /// <summary>Re-filters the grid with the changed filter.</summary>
        void ResumeNotifications();
    }

    internal class ColumnFilterDescriptor : IColumnFilterDescriptor
    {
        private readonly GridViewColumn m_column;

        private int m_suspended;

        public ColumnFilterDescriptor(GridViewColumn column)
        {
            m_column = column;
            FieldFilter = new FieldFilterDescriptor(Changed);
        }

        public FieldFilterDescriptor FieldFilter { get; private set; }

        public void SuspendNotifications()
        {
            m_suspended++;
        }

        public void ResumeNotifications()
        {
            if (m_suspended > 0)
            {
                m_suspended--;
            }
            if (m_suspended == 0)
            {
                m_column.OnFilterChanged();
            }
        }

        private void Changed()
        {
            if (m_suspended == 0)
            {
                m_column.OnFilterChanged();
            }
        }
    }

    /// <summary>Arguments of RadGridView.AddingNewDataItem.</summary>
    public class GridViewAddingNewEventArgs : CancelEventArgs
    {
        public GridViewAddingNewEventArgs(RadGridView owner)
        {
            OwnerGridViewItemsControl = owner;
        }

        /// <summary>The grid that is adding the item.</summary>
        public RadGridView OwnerGridViewItemsControl { get; private set; }

        /// <summary>The object to add; when left null the grid creates one itself.</summary>
        public object NewObject { get; set; }
    }
}
