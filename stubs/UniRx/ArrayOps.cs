// Part of the UniRx stand-in: copy-on-write helpers for observer arrays.
using System;

namespace UniRx
{
    internal static class ArrayOps
    {
        public static T[] Add<T>(T[] array, T item)
        {
            var result = new T[array.Length + 1];
            Array.Copy(array, result, array.Length);
            result[array.Length] = item;
            return result;
        }

        public static T[] Remove<T>(T[] array, T item)
        {
            int index = Array.IndexOf(array, item);
            if (index < 0) return array;
            var result = new T[array.Length - 1];
            Array.Copy(array, 0, result, 0, index);
            Array.Copy(array, index + 1, result, index, array.Length - index - 1);
            return result;
        }
    }
}
