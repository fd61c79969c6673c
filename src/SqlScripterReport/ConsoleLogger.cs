/*
 * Writes info, warning and error lines to the console, with all three methods sharing one lock so
 * that a colored line and its color reset are not interleaved with writes from other threads.
 */
using System;

namespace SqlScripter.BusinessLogic
{
    public static class ConsoleLogger
    {
        private static object syncLock;
        static ConsoleLogger()
        {
            syncLock = new object();
            try
            {
                // Setting the buffer width can throw, for example when output is redirected.
                // Swallowing the exception keeps the static constructor from failing, which would
                // make every later call throw.
                Console.BufferWidth = 200;
            }
            catch
            { }

        }
        public static void LogInfo(string text)
        {
            lock (syncLock)
            {
                Console.WriteLine(text);
            }
        }

        public static void LogError(string text)
        {
            lock (syncLock)
            {
                Console.ForegroundColor = ConsoleColor.Red;
                Console.WriteLine(text);
                // The color is reset to gray, not to whatever color was set before.
                Console.ForegroundColor = ConsoleColor.Gray;
            }
        }

        public static void LogWarning(string text)
        {
            lock (syncLock)
            {
                Console.ForegroundColor = ConsoleColor.Yellow;
                Console.WriteLine(text);
                Console.ForegroundColor = ConsoleColor.Gray;
            }
        }
    }
}
