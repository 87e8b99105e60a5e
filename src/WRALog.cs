using System;
using System.IO;

namespace WRA
{
    /// <summary>
    /// The program's plain text log beside the executable. Every entry is one line
    /// "[time] [level] message", the form the log tab reads back.
    /// </summary>
    public static class WRALog
    {
        public enum Type { LocalLoad, LocalCacheOK, LocalLoadFavorites, LocalCacheFavorites }

        private static readonly string LogFile = AppDomain.CurrentDomain.BaseDirectory + "log.txt";
        private static readonly object LogLock = new object();
        private static bool StartedThisRun;

        /// <summary>
        /// Lines already written in this run (before the main window exists) are kept.
        /// </summary>
        public static void CreateLogFile()
        {
            lock (LogLock)
            {
                Start();
            }
        }

        public static void WriteInfo(string text)
        {
            Write(WRAStatic.LogType_Info, text);
        }

        public static void WriteWarning(string text)
        {
            Write("Warning", text);
        }

        public static void WriteError(string text)
        {
            Write(WRAStatic.LogType_Error, text);
        }

        public static void WriteError(string text, Exception ex)
        {
            Write(WRAStatic.LogType_Error, ex == null ? text : text + ": " + ex);
        }

        public static void WriteError(Exception ex)
        {
            Write(WRAStatic.LogType_Error, ex.ToString());
        }

        public static void WriteLine(string text, Type type)
        {
            Write(type.ToString(), text);
        }

        public static string ReadLog()
        {
            lock (LogLock)
            {
                return File.Exists(LogFile) ? File.ReadAllText(LogFile) : "";
            }
        }

        /// <summary>
        /// The first entry of a run, or CreateLogFile, replaces the previous run's log.
        /// </summary>
        private static void Start()
        {
            if (!StartedThisRun)
                File.WriteAllText(LogFile, "");
            StartedThisRun = true;
        }

        private static void Write(string level, string text)
        {
            string line = string.Format("[{0:yyyy-MM-dd HH:mm:ss}] [{1}] {2}", DateTime.Now, level, text.Replace("\r", "").Replace("\n", " "));
            lock (LogLock)
            {
                Start();
                File.AppendAllText(LogFile, line + Environment.NewLine);
            }
        }
    }
}
