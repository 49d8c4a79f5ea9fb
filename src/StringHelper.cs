/*
 * Hashes strings into 64-bit keys and tests whether a string is in an array.
 */
using UnityEngine;

public sealed class StringHelper
{
    public static ulong Hash(string str)
    {
        ulong hash = 3074457345618258791;
        for (int i = 0; i < str.Length; i++)
        {
            // Each character is added, then the sum is multiplied, with ulong overflow wrapping
            // silently. An empty string returns the start value.
            hash += str[i];
            hash *= 3074457345618258799;
        }
        return hash;
    }

    public static bool FindStringInArray(string str, string[] strings)
    {
        // A null array throws when foreach starts.
        foreach (string candidate in strings)
        {
            if (candidate == str)
            {
                return true;
            }
        }
        return false;
    }
}
