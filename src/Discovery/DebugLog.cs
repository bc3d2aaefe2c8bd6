using System;

namespace Discovery
{
    /// <summary>
    /// Writes the game's messages to the console, errors to standard error.
    /// </summary>
    public class DebugLog
    {
        public void Log(string message)
        {
            Console.WriteLine(message);
        }

        public void LogError(string message, Exception exception)
        {
            Console.Error.WriteLine(message + Environment.NewLine + exception);
        }
    }
}
