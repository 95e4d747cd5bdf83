using System;

namespace BrivoRo.Animo.Tools
{
    /// <summary>
    /// The core's log. Sink receives every entry; it writes to the console until the host (the
    /// Unity side) routes it elsewhere, for example to Debug.Log.
    /// </summary>
    public static class AnimoLogger
    {
        public enum Levels
        {
            Log,
            Warning,
            Error,
            Exception,
        }

        public static Action<Levels, string, Exception> Sink { get; set; } = WriteToConsole;

        public static void Log(string message) => Sink?.Invoke(Levels.Log, message, null);
        public static void LogWarning(string message) => Sink?.Invoke(Levels.Warning, message, null);
        public static void LogError(string message) => Sink?.Invoke(Levels.Error, message, null);
        public static void LogException(Exception exception) => Sink?.Invoke(Levels.Exception, exception.Message, exception);

        private static void WriteToConsole(Levels level, string message, Exception exception)
        {
            var text = exception != null ? $"[{level}] {exception}" : $"[{level}] {message}";
            if (level == Levels.Log) Console.WriteLine(text);
            else Console.Error.WriteLine(text);
        }
    }
}
