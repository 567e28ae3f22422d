/*
 * Writes each message at or above minLogLevel as one timestamped line to the console and appends
 * it to the log file. A single lock keeps lines from different threads from interleaving.
 */
using System;
using System.IO;

namespace selteVan
{
    /// <summary>
    /// Log of the program: time, level and text go to the console and to BraneLix.log beside
    /// BraneLix.cfg. Levels below minLogLevel (TRACE 0, DEBUG 1, INFO 2, WARN 3, ERR 4) are dropped.
    /// </summary>
    public static class LOG
    {
        public static int minLogLevel = 1;
        public const string LOG_FILE_NAME = "BraneLix.log";
        static readonly object logLock = new object();
        static StreamWriter? logWriter;

        public static void TRACE(string txt) => Write(0, "TRACE", txt);
        public static void DEBUG(string txt) => Write(1, "DEBUG", txt);
        public static void INFO(string txt) => Write(2, "INFO", txt);
        public static void WARN(string txt) => Write(3, "WARN", txt);
        public static void ERR(string txt) => Write(4, "ERR", txt);

        public static string GetLogFilePath()
            => Path.Combine(Path.GetDirectoryName(BraneLixCfg.GetFullPathBraneLixCfg()), LOG_FILE_NAME);

        static void Write(int level, string levelName, string txt)
        {
            // Filtered before the lock, so dropped levels never take it.
            if (level < minLogLevel)
                return;
            string line = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {levelName} {txt}";
            lock (logLock)
            {
                Console.WriteLine(line);
                try
                {
                    // Opened on first use in append mode and shared for reading and writing, so
                    // LogSender can read the file meanwhile. If opening throws, the writer stays
                    // null and the next call tries again.
                    logWriter ??= new StreamWriter(new FileStream(GetLogFilePath(), FileMode.Append, FileAccess.Write, FileShare.ReadWrite)) { AutoFlush = true };
                    logWriter.WriteLine(line);
                }
                catch (Exception) { }
            }
        }

        public static void Flush()
        {
            lock (logLock)
            {
                Console.Out.Flush();
                logWriter?.Flush();
            }
        }
    }
}
