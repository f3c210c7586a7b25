/*
 * Returns the difference between the first pair of upper-cased characters that differ, or zero
 * when both strings end together.
 */
using System;

internal static class StringCompare
{
    // Case-insensitive comparison of two zero-terminated wide strings.
    internal static unsafe int _ustricmp(char* string1, char* string2)
    {
        char upper1, upper2;
        do
        {
            upper1 = char.ToUpperInvariant(*string1);
            upper2 = char.ToUpperInvariant(*string2);
            string1++;
            string2++;
        } while (upper1 != 0 && upper1 == upper2);
        return upper1 - upper2;
    }
}
