using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using LoggerdotNET;
using Newtonsoft.Json;
using Utility;
using Utility.Model;
using Xunit;

public class UpdateScanTests : IDisposable
{
    /// <summary>
    /// These two strings are keys in the device file's Searches map. The stub's Search matches keys
    /// exactly. In the first test, the lists found under these two keys come back tagged
    /// availableupdates and servicingupdates.
    /// </summary>
    private const string Available = "{59DCE67E-3919-4608-950A-8284BCA2CE4B}";
    private const string Servicing = "{41723DB7-02F5-4943-AEAC-19FDA4299B75}";
    /// <summary>
    /// The version starts with "10.", so UtilityClass.IsWindows10 accepts the device.
    /// </summary>
    private const string Windows10 = "10.0.19045.5131";

    private readonly string dir = Directory.CreateTempSubdirectory().FullName;
    private readonly string logPath;

    public UpdateScanTests()
    {
        // The result file lives in the working directory and is shared by all tests. It is deleted
        // first so a file left from an earlier test is never read as this test's result.
        File.Delete(ApplicationConstants.ResultFile);
        this.logPath = Path.Combine(this.dir, "scan.log");
        Logger.SetFileStoreLogPath(this.logPath);
    }

    public void Dispose()
    {
        File.Delete(ApplicationConstants.ResultFile);
        Directory.Delete(this.dir, true);
    }

    private static object Id(string id, int revision) => new { UpdateID = id, RevisionNumber = revision };

    private static object Entry(string id, int revision, string result, int daysAgo) =>
        new { UpdateIdentity = Id(id, revision), ResultCode = result, DaysAgo = daysAgo };

    /// <summary>
    /// Anonymous objects whose JSON matches the stub's Device shape. ResultCode is given by name,
    /// which the stub reads with JsonStringEnumConverter.
    /// </summary>
    private static object Device(string version, object[] available, object[] servicing, params object[] history) =>
        new { ProductVersionString = version, Searches = new Dictionary<string, object[]> { [Available] = available, [Servicing] = servicing }, History = history };

    private string WriteJson(string name, object content)
    {
        var path = Path.Combine(this.dir, name);
        File.WriteAllText(path, JsonConvert.SerializeObject(content));
        return path;
    }

    private static int FreePort()
    {
        // Port 0 lets the system pick an unused loopback port. The port is released again so the
        // service can bind it, or so nothing listens on it.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }

    private static List<MetadataInfoModel> ReadResult(string path)
    {
        // While the file is missing or only partly written, reading throws or gives null, and
        // Wait.Until retries.
        return Wait.Until(() => JsonConvert.DeserializeObject<List<MetadataInfoModel>>(File.ReadAllText(path)), list => list != null);
    }

    private string StartScan(object device, int port)
    {
        Environment.SetEnvironmentVariable("WUA_DEVICE_FILE", this.WriteJson("device.json", device));
        Environment.SetEnvironmentVariable("UPDATE_SERVICE_URL", "http://127.0.0.1:" + port + "/");
        // The file is polled afterwards, so the scan may still be running when this returns.
        UpdateCatalogFetcher.StartUpdateScan();
        return ApplicationConstants.ResultFile;
    }

    /// <summary>
    /// Scans the device against the stand-in service holding the catalog IDs, and returns the
    /// written list by update ID.
    /// </summary>
    private Dictionary<string, MetadataInfoModel> Scan(object device, params string[] catalogIds)
    {
        // Every field is derived from the ID, so a test can check which catalog value ended up in
        // which result field.
        var catalog = catalogIds.Select(id => new
        {
            UpdateID = id, Title = "Title of " + id, Description = "About " + id, MoreInfoUrl = "http://127.0.0.1/kb/" + id,
            KBArticleID = "KB-" + id, IsLeaf = true, CreationDate = "2026-11-10T17:00:00Z", Classification = "class-" + id
        });
        var port = FreePort();
        var service = UpdateService.Start(port, this.WriteJson("catalog.json", catalog));
        try
        {
            var result = this.StartScan(device, port);
            var list = ReadResult(result);
            // Checks that no update ID appears twice before the list is keyed by ID.
            Assert.Equal(list.Count, list.Select(u => u.UpdateGuid).Distinct().Count());
            return list.ToDictionary(u => u.UpdateGuid);
        }
        finally
        {
            // Closing the listener ends the service's loop and frees the port.
            service.Close();
        }
    }

    [Fact]
    public void ScanTagsEachListWithItsStatusAndWritesCatalogMetadataOncePerUpdate()
    {
        // "in-both" appears in both searches, and the expected tag shows that servicing wins. The
        // succeeded entry, 10 days old, is expected as installable; the failed one, 20 days old,
        // as history.
        var device = Device(Windows10,
            new[] { Id("available", 201), Id("in-both", 202) },
            new[] { Id("servicing", 105), Id("in-both", 202) },
            Entry("downloaded", 200, "orcSucceeded", 10),
            Entry("failed", 300, "orcFailed", 20));

        var updates = this.Scan(device, "available", "servicing", "in-both", "downloaded", "failed");

        Assert.Equal(new Dictionary<string, string>
        {
            ["available"] = "availableupdates",
            ["servicing"] = "servicingupdates",
            ["in-both"] = "servicingupdates",
            ["downloaded"] = "installableupdates",
            ["failed"] = "historyupdates"
        }, updates.ToDictionary(u => u.Key, u => u.Value.UpdateStatus));
        var failed = updates["failed"];
        // UpdateType comes from the catalog's IsLeaf, and ClassificationGUID from the category ID.
        Assert.Equal(("Title of failed", "About failed", "http://127.0.0.1/kb/failed", "KB-failed", "class-failed", "true", "2026-11-10T17:00:00Z"),
            (failed.Title, failed.Description, failed.MoreInfoUrl, failed.KbArticleId, failed.ClassificationGUID, failed.UpdateType, failed.PublishedDate));
    }

    [Fact]
    public void OldFailuresOSUpdatesShortRevisionsAndUnknownIDsAreLeftOut()
    {
        // OSUpdates is a shared static list, so the entry is removed in finally whatever the
        // outcome.
        ApplicationConstants.OSUpdates.Add("os-update");
        try
        {
            // Only revision 100 survives. Revision 99 falls below it, the 100-day-old failure is
            // dropped while the 20-day-old one above was kept, the OS update is listed in
            // OSUpdates, and "unknown" is not in the catalog.
            var device = Device(Windows10,
                new[] { Id("revision-100", 100), Id("revision-99", 99), Id("unknown", 400) },
                new object[0],
                Entry("old-failure", 300, "orcFailed", 100),
                Entry("os-update", 300, "orcSucceeded", 5));

            var updates = this.Scan(device, "revision-100", "revision-99", "old-failure", "os-update");

            Assert.Equal(new[] { "revision-100" }, updates.Keys);
        }
        finally
        {
            ApplicationConstants.OSUpdates.Remove("os-update");
        }
    }

    [Fact]
    public void DeviceWhoseAgentIsNotWindows10sGetsNoScanAndNoFile()
    {
        // Version 6.3 does not start with "10.", so no scan should run.
        var result = this.StartScan(Device("6.3.9600.18838", new[] { Id("available", 201) }, new object[0]), FreePort());

        // After a second the file must still be missing.
        Thread.Sleep(1000);
        Assert.False(File.Exists(result));
    }

    [Fact]
    public void WithNoServiceListeningTheScanWritesAnEmptyListAndLogsTheFailure()
    {
        // Nothing listens on the free port, so the request to the service fails, yet the scan
        // still writes an empty list.
        var result = this.StartScan(Device(Windows10, new[] { Id("available", 201) }, new object[0]), FreePort());

        Assert.Empty(ReadResult(result));
        var log = Wait.Until(() => File.ReadAllLines(this.logPath), l => l.Any(line => line.Contains("Connection refused")));
        Assert.Contains(log, line => line.Contains("Exception : ") && line.Contains("Connection refused"));
    }
}
