using System;
using System.Collections.Generic;

public static class StringHelper
{
    /// <summary>
    /// Replaces each copy of str1, ignoring case. The search goes on after the inserted str2, so a
    /// str2 that contains str1 is not replaced again; an empty str1 replaces nothing.
    /// </summary>
    public static string ReplaceIgnoreCase(this string main, string str1, string str2)
    {
        var index = main.IndexOf(str1, StringComparison.CurrentCultureIgnoreCase);
        while (str1.Length > 0 && index != -1)
        {
            main = main.Remove(index, str1.Length).Insert(index, str2);
            index = main.IndexOf(str1, index + str2.Length, StringComparison.CurrentCultureIgnoreCase);
        }
        return main;
    }
}
