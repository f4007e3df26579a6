/*
 * Hosts a two-grid picker whose dependency properties are forwarded to MultiSelectionFullView. The
 * items sources go straight to the grids' ItemsSource, and SelectedIndex is mirrored with the
 * right grid's selection in both directions. SelectedItem is written only by Choose. The view's
 * add button, a double click and Enter on the left grid all call Choose with the left grid's
 * current selection, which pulses SelectedItem to the item and back to null. The control never
 * adds to the right list itself; the host reacts to SelectedItem through its binding.
 */
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ControlLibrary.DataGridExtensions.DataGridFilters;

namespace ControlLibrary.SelectionControls
{
    // Two-list picker: items chosen in the left list (double click, Enter or the arrow button) are offered as
    // SelectedItem, which the host adds to the right list; Delete removes rows from the right list.
    public class MultiSelectionControl : UserControl
    {
        /// <summary>
        /// Setting either items source replaces the matching grid's ItemsSource. The view already
        /// exists, because the constructor creates it before any property can be set on the
        /// instance.
        /// </summary>
        public static readonly DependencyProperty LeftItemsSourceProperty =
            DependencyProperty.Register("LeftItemsSource", typeof(IEnumerable), typeof(MultiSelectionControl),
                new PropertyMetadata(null, (d, e) => ((MultiSelectionControl)d).view.LeftDataGrid.ItemsSource = (IEnumerable)e.NewValue));

        public static readonly DependencyProperty RightItemsSourceProperty =
            DependencyProperty.Register("RightItemsSource", typeof(IEnumerable), typeof(MultiSelectionControl),
                new PropertyMetadata(null, (d, e) => ((MultiSelectionControl)d).view.RightDataGrid.ItemsSource = (IEnumerable)e.NewValue));

        /// <summary>
        /// Two-way by default, so a plain binding in the host receives each chosen item.
        /// </summary>
        public static readonly DependencyProperty SelectedItemProperty =
            DependencyProperty.Register("SelectedItem", typeof(object), typeof(MultiSelectionControl),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        /// <summary>
        /// -1 means no row. A new value selects that row in the right grid, and the grid's
        /// SelectionChanged writes its index back.
        /// </summary>
        public static readonly DependencyProperty SelectedIndexProperty =
            DependencyProperty.Register("SelectedIndex", typeof(int), typeof(MultiSelectionControl),
                new FrameworkPropertyMetadata(-1, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                    (d, e) => ((MultiSelectionControl)d).view.RightDataGrid.SelectedIndex = (int)e.NewValue));

        private readonly MultiSelectionFullView view;

        public MultiSelectionControl()
        {
            view = new MultiSelectionFullView(this);
            Content = view;
        }

        public object CurrentView
        {
            get { return view; }
        }

        public IEnumerable LeftItemsSource
        {
            get { return (IEnumerable)GetValue(LeftItemsSourceProperty); }
            set { SetValue(LeftItemsSourceProperty, value); }
        }

        public IEnumerable RightItemsSource
        {
            get { return (IEnumerable)GetValue(RightItemsSourceProperty); }
            set { SetValue(RightItemsSourceProperty, value); }
        }

        public object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }

        public int SelectedIndex
        {
            get { return (int)GetValue(SelectedIndexProperty); }
            set { SetValue(SelectedIndexProperty, value); }
        }

        internal void Choose(object item)
        {
            // Null means nothing was selected in the left grid, so nothing is offered.
            if (item == null)
            {
                return;
            }
            // SetCurrentValue keeps any binding on SelectedItem in place, so a two-way binding
            // gets the item and then null.
            SetCurrentValue(SelectedItemProperty, item);
            // cleared again, so choosing the same item once more is seen as a change
            SetCurrentValue(SelectedItemProperty, null);
        }
    }

    // The view of MultiSelectionControl: the left (filtered) grid, the add button and the right grid.
    public class MultiSelectionFullView : UserControl
    {
        internal MultiSelectionFullView(MultiSelectionControl owner)
        {
            LeftDataGrid = new FilteredDataGrid { IsReadOnly = true, SelectionMode = DataGridSelectionMode.Single };
            RightDataGrid = new Microsoft.Windows.Controls.DataGrid { CanUserAddRows = false, SelectionMode = DataGridSelectionMode.Single };
            var add = new Button { Content = "\u2192", Margin = new Thickness(6), Padding = new Thickness(8, 2, 8, 2), VerticalAlignment = VerticalAlignment.Center };

            add.Click += (s, e) => owner.Choose(LeftDataGrid.SelectedItem);
            LeftDataGrid.MouseDoubleClick += (s, e) => owner.Choose(LeftDataGrid.SelectedItem);
            // Enter is caught in the preview phase and marked handled, so the grid does not
            // process the key itself.
            LeftDataGrid.PreviewKeyDown += (s, e) =>
            {
                if (e.Key == Key.Enter)
                {
                    owner.Choose(LeftDataGrid.SelectedItem);
                    e.Handled = true;
                }
            };
            // Writing back through SetCurrentValue keeps the host's binding. The SelectedIndex
            // callback then sets the grid to the index it already has.
            RightDataGrid.SelectionChanged += (s, e) => owner.SetCurrentValue(MultiSelectionControl.SelectedIndexProperty, RightDataGrid.SelectedIndex);

            // The left and right grids share the width in two star columns, and the button sits in
            // the auto-sized middle column. The left grid stays in column 0 by default.
            var grid = new Grid();
            grid.ColumnDefinitions.Add(new ColumnDefinition());
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition());
            Grid.SetColumn(add, 1);
            Grid.SetColumn(RightDataGrid, 2);
            grid.Children.Add(LeftDataGrid);
            grid.Children.Add(add);
            grid.Children.Add(RightDataGrid);
            Content = grid;
        }

        public FilteredDataGrid LeftDataGrid { get; private set; }

        public Microsoft.Windows.Controls.DataGrid RightDataGrid { get; private set; }
    }
}
