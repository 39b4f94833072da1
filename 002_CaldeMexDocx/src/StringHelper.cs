using System;
using System.Collections.Generic;

public static class StringHelper
{
    /// <summary>
    /// Repeats until str1 is gone. If str1 is empty, or str2 contains str1 ignoring case, the loop
    /// never ends.
    /// </summary>
    public static string ReplaceIgnoreCase(this string main, string str1, string str2)
    {
        while (main.IndexOf(str1, StringComparison.CurrentCultureIgnoreCase) != -1)
        {
            var index = main.IndexOf(str1, StringComparison.CurrentCultureIgnoreCase);
            main = main.Remove(index, str1.Length).Insert(index, str2);
        }
        return main;
    }
}
