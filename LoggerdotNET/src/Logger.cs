/*
 * Static helpers that turn messages and exceptions into StoreLogs entries on LogManager.MessageQ,
 * and that separately append timestamped lines straight to a file.
 */
using System;
using System.IO;

namespace LoggerdotNET
{
    public class Logger
    {
        public static void SetFileStoreLogPath(string logPath)
        {
            LogManager.LogPath = logPath;
        }

        public static void LogMessage(string message)
        {
            LogManager.MessageQ.Enqueue(new StoreLogs(message));
        }

        public static void LogException(Exception exp)
        {
            LogManager.MessageQ.Enqueue(new StoreLogs(String.Format("Exception : {0} ", exp.Message)));
            // An exception produces two queued entries, the message then the stack trace, so
            // entries from other threads may fall between them.
            LogManager.MessageQ.Enqueue(new StoreLogs(exp.StackTrace));
        }

        public static void LogToFile(string path, string message)
        {
            // Any failure, such as a bad path or a locked file, is swallowed, so the line is lost
            // without notice.
            try
            {
                using FileStream fileStream = new FileStream(path, FileMode.OpenOrCreate, FileAccess.Write);
                using StreamWriter writer = new StreamWriter(fileStream);
                // OpenOrCreate starts at position 0, so seeking to the end makes the write append
                // instead of overwriting existing text.
                writer.BaseStream.Seek(0, SeekOrigin.End);
                writer.WriteLine(DateTime.Now + " : " + message);
                writer.Flush();
                writer.Close();
                fileStream.Close();
            }
            catch (Exception)
            {
            }
        }
    }
}
