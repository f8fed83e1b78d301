using System.Collections.Generic;

namespace RalsaFen
{
    /// <summary>
    /// The program's arguments, kept by Main for the parts of the game that read them.
    /// </summary>
    public static class CommandLineArguments
    {
        public static string[] Args { get; set; } = new string[0];

        public static List<string> Parse()
        {
            return new List<string>(Args);
        }
    }
}
