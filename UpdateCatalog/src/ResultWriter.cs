using System.IO;
using Utility;

public static class ResultWriter
{
    /// <summary>
    /// Writes the scan's JSON list to ApplicationConstants.ResultFile.
    /// </summary>
    public static void WriteDataToFile(string data)
    {
        File.WriteAllText(ApplicationConstants.ResultFile, data);
    }
}
