// Stand-in for ModestTree's collection helpers used with Zenject (ContainsItem, RemoveWithConfirm).
using System;
using System.Collections.Generic;
using System.Linq;

namespace ModestTree
{
    public static class MiscExtensions
    {
        public static bool ContainsItem<T>(this IEnumerable<T> list, T value)
        {
            return list.Contains(value);
        }

        /// <summary>Removes the item; it is an error if the list does not hold it.</summary>
        public static void RemoveWithConfirm<T>(this IList<T> list, T item)
        {
            if (!list.Remove(item))
                throw new InvalidOperationException("RemoveWithConfirm: item not found: " + item);
        }
    }
}
