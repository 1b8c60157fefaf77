using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using VBETools;

namespace Utility
{
    /// <summary>
    /// A BindingList that a DataGridView can sort by the clicked column, comparing the bound
    /// property through PropertyComparer.
    /// </summary>
    /// <typeparam name="T">The item in the list</typeparam>
    [ComVisible(false)]
    public class SortableBindingList<T> : BindingList<T>
    {
        private bool isSorted;
        private PropertyDescriptor sortProperty;
        private ListSortDirection sortDirection;

        public SortableBindingList(IList<T> list) : base(list)
        {
        }

        protected override bool SupportsSortingCore => true;

        protected override bool IsSortedCore => isSorted;

        protected override PropertyDescriptor SortPropertyCore => sortProperty;

        protected override ListSortDirection SortDirectionCore => sortDirection;

        protected override void ApplySortCore(PropertyDescriptor prop, ListSortDirection direction)
        {
            // Items is the list handed to the constructor, so it is sorted in place.
            if (Items is List<T> items)
            {
                items.Sort(new PropertyComparer<T>(prop, direction));
                sortProperty = prop;
                sortDirection = direction;
                isSorted = true;
                OnListChanged(new ListChangedEventArgs(ListChangedType.Reset, -1));
            }
        }

        protected override void RemoveSortCore()
        {
            isSorted = false;
            sortProperty = null;
        }
    }
}
