// Stand-in for Rhino's RhinoApp (namespace Rhino), whose command line is here the process's
// standard output.
using System;
using System.IO;

namespace Rhino
{
    public static class RhinoApp
    {
        /// <summary>
        /// Writes to the standard output stream itself, so it still reaches the console after
        /// Console.Out has been replaced.
        /// </summary>
        private static readonly TextWriter commandLine = new StreamWriter(Console.OpenStandardOutput()) { AutoFlush = true };

        public static void WriteLine(string message)
        {
            commandLine.WriteLine(message);
        }
    }
}
