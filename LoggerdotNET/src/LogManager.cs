namespace LoggerdotNET
{
    using System.Threading;

    /// <summary>
    /// Holds the log path and the queue that Logger fills. One background thread, started on first
    /// use, takes each entry off the queue in order and appends it to the file at LogPath.
    /// </summary>
    public static class LogManager
    {
        public static string LogPath { get; set; }

        public static BlockingQueue<StoreLogs> MessageQ { get; } = new BlockingQueue<StoreLogs>(100);

        static LogManager()
        {
            // A background thread, so a program that has finished its work can end while it waits.
            new Thread(WriteQueuedLogs) { IsBackground = true }.Start();
        }

        private static void WriteQueuedLogs()
        {
            while (true)
            {
                // Taken off before LogPath is read, so an entry goes to the path set when it is
                // written, not to one read while the thread waited.
                var log = MessageQ.Dequeue();
                Logger.LogToFile(LogPath, log.Message);
            }
        }
    }
}
