// Stand-in for the Windows Update Agent of the host, which only Windows has: the types and members
// the update scan calls, answering for the device described in the JSON file named by the
// environment variable WUA_DEVICE_FILE (see sample-device.json). With no file, the device has no
// updates and reports no version.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;

public enum UpdateState
{
    orcSucceeded,
    orcFailed
}

public class UpdateIdentity
{
    public string UpdateID { get; set; }
    public int RevisionNumber { get; set; }
}

public class UpdateEntry
{
    public UpdateIdentity UpdateIdentity { get; set; }
    public UpdateState ResultCode { get; set; }
    /// <summary>
    /// The device file gives an entry's age in days, so a sample stays as old as it was written.
    /// </summary>
    public int DaysAgo { get; set; }
    [JsonIgnore]
    public DateTime Date => DateTime.Now.AddDays(-DaysAgo);
}

public class SearchResultItem
{
    public UpdateIdentity Identity { get; set; }
}

public class SearchResult
{
    public List<SearchResultItem> Updates { get; set; }
}

public interface IUpdateSearcher
{
    int GetTotalHistoryCount();
    List<UpdateEntry> QueryHistory(int startIndex, int count);
    SearchResult Search(string criteria);
}

public class UpdateSession
{
    public IUpdateSearcher CreateUpdateSearcher()
    {
        return Device.Load();
    }
}

public class WindowsUpdateAgentInfo
{
    /// <summary>
    /// Answers "ProductVersionString" with the device's agent version; anything else with null.
    /// </summary>
    public object GetInfo(string infoIdentifier)
    {
        return infoIdentifier == "ProductVersionString" ? Device.Load().ProductVersionString : null;
    }
}

/// <summary>
/// The device file: the agent's version, its update history and, for each search criteria, the
/// updates a search finds.
/// </summary>
internal class Device : IUpdateSearcher
{
    public string ProductVersionString { get; set; }
    public List<UpdateEntry> History { get; set; } = new List<UpdateEntry>();
    public Dictionary<string, List<UpdateIdentity>> Searches { get; set; } = new Dictionary<string, List<UpdateIdentity>>();

    public static Device Load()
    {
        var path = Environment.GetEnvironmentVariable("WUA_DEVICE_FILE");
        if (string.IsNullOrEmpty(path) || !File.Exists(path)) return new Device();
        var options = new JsonSerializerOptions { Converters = { new JsonStringEnumConverter() } };
        return JsonSerializer.Deserialize<Device>(File.ReadAllText(path), options);
    }

    public int GetTotalHistoryCount()
    {
        return History.Count;
    }

    public List<UpdateEntry> QueryHistory(int startIndex, int count)
    {
        return History.Skip(startIndex).Take(count).ToList();
    }

    public SearchResult Search(string criteria)
    {
        Searches.TryGetValue(criteria, out var found);
        var items = (found ?? new List<UpdateIdentity>()).Select(id => new SearchResultItem { Identity = id });
        return new SearchResult { Updates = items.ToList() };
    }
}
