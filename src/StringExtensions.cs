/*
 * Adds a Contains overload with ordinal or case-insensitive ordinal search. A null source yields
 * false, since the null comparison is false.
 */
using System;

public static class StringExtensions
{
    public static bool Contains(this string source, string toCheck, bool caseSensitive)
    {
        if (caseSensitive)
        {
            return source?.IndexOf(toCheck, StringComparison.Ordinal) >= 0;
        }

        return source?.IndexOf(toCheck, StringComparison.OrdinalIgnoreCase) >= 0;
    }
}
