using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace AllGamesLib.Extensions
{
    /// <summary>
    /// Class for all extension methods
    /// </summary>
    public static class ExtensionMethods
    {
        /// <summary>
        /// Adds an item to the ObservableCollection at a sorted place.
        /// </summary>
        /// <typeparam name="T">Type of the ObservableCollection</typeparam>
        /// <param name="source">The list where to add</param>
        /// <param name="item">The item to add</param>
        /// <param name="inverted">True if sorting is inverted</param>
        /// <param name="specialComparer">An IComparer to use instead of the default comparer</param>
        public static void AddSorted<T>(this ObservableCollection<T> source, T item, bool inverted = false, IComparer<T> specialComparer = null) where T : IComparable<T>
        {
            // A null collection is ignored silently, and the item is not added.
            if (source == null) return;
            // When no comparer is passed, IComparable<T> on the item decides the order.
            IComparer<T> comparer = specialComparer ?? Comparer<T>.Default;
            // Ascending order is assumed to already hold; an unsorted list gets no guarantee of
            // position.
            if (source.Count == 0)
                source.Add(item);
            else
            {
                int compareResult;
                if (!inverted)
                {
                    // Fast paths: append when the item is not smaller than the last, prepend when
                    // not larger than the first. Equal items go after existing ones at the end but
                    // before them at the start.
                    if (comparer.Compare(source[source.Count - 1], item) <= 0)
                        source.Add(item);
                    else if (comparer.Compare(source[0], item) >= 0)
                        source.Insert(0, item);
                    else
                    {
                        int index;
                        for (index = 0; index < source.Count; index++)
                        {
                            // Inserts before the first element that is not smaller, e.g. adding 5
                            // to [1,4,7] gives [1,4,5,7].
                            compareResult = comparer.Compare(source[index], item);
                            if (compareResult >= 0)
                                break;
                        }
                        source.Insert(index, item);
                    }
                }
                else
                {
                    // Same logic for a descending list: append when the last is not smaller,
                    // prepend when the first is not larger.
                    if (comparer.Compare(source[source.Count - 1], item) >= 0)
                        source.Add(item);
                    else if (comparer.Compare(source[0], item) <= 0)
                        source.Insert(0, item);
                    else
                    {
                        int index;
                        for (index = 0; index < source.Count; index++)
                        {
                            // Inserts before the first element not larger, e.g. adding 5 to
                            // [9,6,2] gives [9,6,5,2].
                            compareResult = comparer.Compare(source[index], item);
                            if (compareResult <= 0)
                                break;
                        }
                        source.Insert(index, item);
                    }
                }
            }
        }
    }
}
