/*
 * Extends ListBox with a bindable list that mirrors its multi-item selection, because the built-in
 * SelectedItems property is read-only and cannot be bound from a view model.
 */
using System.Collections;
using System.Windows;
using System.Windows.Controls;

namespace Obtato.DataExportTool.Controls
{
    public class ListBoxEx
        : ListBox
    {
        public static readonly DependencyProperty BindableSelectedItemsProperty
            = DependencyProperty.Register(
                "BindableSelectedItems",
                typeof(IList),
                typeof(ListBoxEx),
                new PropertyMetadata(null)
            );

        public IList BindableSelectedItems
        {
            get
            {
                return (IList)GetValue(BindableSelectedItemsProperty);
            }

            set
            {
                SetValue(BindableSelectedItemsProperty, value);
            }
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);

            // A fresh ArrayList is assigned on each change so the property value itself changes
            // and bindings are notified. The copy runs one way only: setting BindableSelectedItems
            // selects nothing.
            BindableSelectedItems = new ArrayList(this.SelectedItems);
        }
    }
}
