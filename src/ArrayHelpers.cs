/*
 * Locates indices bracketing a value in an ascending array via Array.BinarySearch, whose negative
 * results encode the insertion point as a bitwise complement, and shuffles arrays or lists in
 * place with a backward random-swap loop.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public static class ArrayHelpers
{
    public static void FindPriorAndNextElementsInIncreasingArray<T>
    (T[] increasingArray, T searchElement, out int priorElement, out int nextElement)
    {
        // Each stays -1 when no neighbour exists on that side, including for null or empty arrays.
        priorElement = -1;
        nextElement = -1;

        if (increasingArray == null || increasingArray.Length < 1)
        {
            return;
        }

        int retValue = Array.BinarySearch(increasingArray, searchElement);

        // For {10,20,30} and 25, ~retValue is 2: next 2, prior 1.
        if (retValue < 0)
        {
            // not found
            int ret = ~retValue;

            // Above every element, e.g. 35, only the last index is a prior.
            if (ret >= increasingArray.Length)
            {
                priorElement = increasingArray.Length - 1;
                nextElement = -1;
            }
            else
            {
                nextElement = ret;

                if (nextElement - 1 >= 0)
                {
                    priorElement = nextElement - 1;
                }
            }
        }
        else
        {
            // exact match found
            priorElement = retValue;

            // An exact match is its own prior: 20 yields prior 1, next 2.
            if (priorElement + 1 < increasingArray.Length)
            {
                nextElement = priorElement + 1;
            }
        }
    }

    public static int FindPriorElementIndexInIncreasingArray<T>(T[] increasingArray, T searchElement)
    {
        int priorIndex = -1;
        int nextIndex = -1;
        FindPriorAndNextElementsInIncreasingArray<T>(increasingArray, searchElement, out priorIndex, out nextIndex);
        return priorIndex;
    }

    // If there is an exact match, return its index,
    // else return the index of the element before the insertion point.
    // If there is no such element return -1.
    public static int GetPriorOrSameElementIndexFromBinarySearchResult(int searchResult)
    {
        if (searchResult < 0)
        {
            // E.g. -3 decodes to insertion point 2, so prior index 1.
            return ~searchResult - 1;
        }

        return searchResult;
    }

    public static void Shuffle<T>(this T[] array)
    {
        int n = array.Length;
        while (n > 1)
        {
            // Range's int bound is exclusive and n-- passes the old n, so k spans 0 to the new n.
            int k = UnityEngine.Random.Range(0, n--);
            T temp = array[n];
            array[n] = array[k];
            array[k] = temp;
        }
    }

    public static void Shuffle<T>(this IList<T> list)
    {
        int n = list.Count;
        while (n > 1)
        {
            int k = UnityEngine.Random.Range(0, n--);
            T temp = list[n];
            list[n] = list[k];
            list[k] = temp;
        }
    }
}
