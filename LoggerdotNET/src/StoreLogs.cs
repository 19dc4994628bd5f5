namespace LoggerdotNET
{
    /// <summary>
    /// One queued log entry.
    /// </summary>
    public class StoreLogs
    {
        public StoreLogs(string message)
        {
            Message = message;
        }

        public string Message { get; }
    }
}
