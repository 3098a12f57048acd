// Stand-in for the logging of LanvonexUniversalLib, which is not available here: each line goes to
// the console with its time and level.
using System;

namespace LanvonexUniversalLib.Logging
{
    public static class Log
    {
        public static void Info(string message) { Write("INFO", message); }
        public static void Warning(string message) { Write("WARNING", message); }
        public static void Error(string message) { Write("ERROR", message); }
        public static void Debug(string message) { Write("DEBUG", message); }
        public static void Networking(string message) { Write("NETWORKING", message); }

        private static void Write(string level, string message)
        {
            Console.WriteLine($"[{DateTime.Now:HH:mm:ss}] [{level}] {message}");
        }
    }
}
