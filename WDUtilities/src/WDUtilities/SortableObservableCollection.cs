using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace WDUtilities
{
    /// <summary>
    /// Observable collection kept in order by its users, who find the place of an item with
    /// BinarySearch.
    /// </summary>
    public class SortableObservableCollection<T> : ObservableCollection<T>
    {
        /// <summary>
        /// Searches the sorted items by their IComparable order; a negative result is the
        /// complement of the index where the item belongs.
        /// </summary>
        public int BinarySearch(T item)
        {
            // The parameterless constructor keeps the items in a List.
            return ((List<T>)Items).BinarySearch(item);
        }
    }
}
