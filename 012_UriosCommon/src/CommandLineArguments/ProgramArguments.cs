using System;
using System.Collections.Generic;

namespace UriosCommon.CommandLineArguments
{
    /// <summary>The program's command-line arguments that reach beyond its start: "/report NAME" offers an office's own reports.</summary>
    public class ProgramArguments
    {
        public List<string> Reports { get; } = new List<string>();

        public static ProgramArguments Parse(IList<string> arguments)
        {
            var result = new ProgramArguments();
            for (int i = 0; i + 1 < arguments.Count; i++)
            {
                if (string.Equals(arguments[i], "/report", StringComparison.OrdinalIgnoreCase))
                    result.Reports.Add(arguments[++i]);
            }
            return result;
        }
    }
}
