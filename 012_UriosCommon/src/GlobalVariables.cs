using UriosCommon.CommandLineArguments;

namespace UriosCommon
{
    /// <summary>Values the whole program shares for one run, such as its command-line arguments.</summary>
    public class GlobalVariables
    {
        private static GlobalVariables _instance;

        public static GlobalVariables Instance => _instance ?? (_instance = new GlobalVariables());

        public ProgramArguments CommandLineArguments { get; set; } = ProgramArguments.Parse(System.Environment.GetCommandLineArgs());
    }
}
