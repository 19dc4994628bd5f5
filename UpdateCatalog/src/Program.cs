/*
 * Points logging at the log file, then runs the update scan.
 */
using LoggerdotNET;
using Utility;

public static class Program
{
    public static void Main()
    {
        Logger.SetFileStoreLogPath(ApplicationConstants.LogFile);
        UpdateCatalogFetcher.StartUpdateScan();
    }
}
