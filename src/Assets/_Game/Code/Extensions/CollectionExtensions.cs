/*
 * Random picks, reordering and shuffling for arrays, lists and dictionaries, all drawing on
 * Unity's Random.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class CollectionExtensions
{
    public static T RandomValue<T>(this T[] array)
    {
        // Unity's integer Random.Range excludes the upper bound, so indexes run from 0 to Length -
        // 1. On an empty array it returns 0 and the indexing throws.
        return array[Random.Range(0, array.Length)];
    }

    public static T RandomValue<T>(this List<T> list)
    {
        return list[Random.Range(0, list.Count)];
    }

    public static void Move<T>(this List<T> list, T item, int newIndex)
    {
        // Removes the first equal item and then inserts, so newIndex counts positions after the
        // removal: moving A to 2 in [A,B,C] gives [B,C,A].
        list.Remove(item);
        list.Insert(newIndex, item);
    }

    public static void Move<T>(this List<T> list, int oldIndex, int newIndex)
    {
        T item = list[oldIndex];
        list.RemoveAt(oldIndex);
        list.Insert(newIndex, item);
    }

    public static TValue RandomValue<TKey, TValue>(this IDictionary<TKey, TValue> dict)
    {
        List<TValue> theValue = dict.Values.ToList();
        int size = theValue.Count;
        Debug.Log(size);
        return theValue[Random.Range(0, size)];
    }

    public static TKey RandomKey<TKey, TValue>(this IDictionary<TKey, TValue> dict)
    {
        List<TKey> theKey = dict.Keys.ToList();
        int size = theKey.Count;
        return theKey[Random.Range(0, size)];
    }

    public static void Shuffle<T>(this IList<T> list)
    {
        for (int i = list.Count - 1; i > 0; i--)
        {
            // j ranges over 0..i inclusive, which makes this a Fisher-Yates shuffle; an element
            // may swap with itself.
            int j = Random.Range(0, i + 1);
            T item = list[i];
            list[i] = list[j];
            list[j] = item;
        }
    }
}
