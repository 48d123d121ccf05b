using System;
using System.Collections.Generic;


/// <summary>
/// Orders strings so digit runs compare by numeric value: "file9" sorts before "file10", where
/// ordinal order puts it after.
/// </summary>
class AlphanumComparatorFast : IComparer<string>
{
    public int Compare(string x, string y)
    {
        string s1 = x;
        // A null sorts before every string, and equals only another null.
        if (s1 == null)
        {
            return y == null ? 0 : -1;
        }

        string s2 = y;
        if (s2 == null)
        {
            return 1;
        }

        int len1 = s1.Length;
        int len2 = s2.Length;
        int marker1 = 0;
        int marker2 = 0;

        // Walk through two the strings with two markers.
        while (marker1 < len1 && marker2 < len2)
        {
            char ch1 = s1[marker1];
            char ch2 = s2[marker2];

            // Some buffers we can build up characters in for each chunk.
            char[] space1 = new char[len1];
            int loc1 = 0;
            char[] space2 = new char[len2];
            int loc2 = 0;

            // Walk through all following characters that are digits or
            // characters in BOTH strings starting at the appropriate marker.
            // Collect char arrays.
            do
            {
                // The first character fixes the chunk kind; the run ends at the first
                // digit/non-digit switch or at the string's end.
                space1[loc1++] = ch1;
                marker1++;

                if (marker1 < len1)
                {
                    ch1 = s1[marker1];
                }
                else
                {
                    break;
                }
            } while (char.IsDigit(ch1) == char.IsDigit(space1[0]));

            do
            {
                space2[loc2++] = ch2;
                marker2++;

                if (marker2 < len2)
                {
                    ch2 = s2[marker2];
                }
                else
                {
                    break;
                }
            } while (char.IsDigit(ch2) == char.IsDigit(space2[0]));

            // If we have collected numbers, compare them numerically.
            // Otherwise, if we have strings, compare them alphabetically. 
            string str1 = new string(space1);
            string str2 = new string(space2);

            int result;

            // Numeric compare happens only when both chunks are digits. Without leading zeros (and the
            // buffer's trailing '\0's) the longer run is the larger number, and runs of one length
            // compare digit by digit, so a run of any length compares.
            if (char.IsDigit(space1[0]) && char.IsDigit(space2[0]))
            {
                string thisNumericChunk = str1.TrimEnd('\0').TrimStart('0');
                string thatNumericChunk = str2.TrimEnd('\0').TrimStart('0');
                result = thisNumericChunk.Length != thatNumericChunk.Length ? thisNumericChunk.Length.CompareTo(thatNumericChunk.Length) : string.CompareOrdinal(thisNumericChunk, thatNumericChunk);
            }
            else
            {
                // Text or mixed chunks use culture-sensitive string.CompareTo.
                result = str1.CompareTo(str2);
            }

            if (result != 0)
            {
                return result;
            }
        }
        // When all shared chunks are equal, the shorter string sorts first, so "a01" comes after
        // "a1" (lengths 3 vs 2).
        return len1 - len2;
    }
}
