/*
 * Checks the logger end to end: a message and an exception reach the log file as timestamped lines
 * in order, writing to a path that cannot be opened throws nothing, and the blocking queue hands
 * items across threads in order.
 */
using System;
using System.IO;
using System.Threading;
using LoggerdotNET;
using Xunit;

public class LoggerTests
{
    [Fact]
    public void MessageAndExceptionReachTheLogFileInOrderAsTimestampedLines()
    {
        var path = Path.GetTempFileName();
        Exception thrown;
        try { throw new InvalidOperationException("disk full"); }
        catch (Exception e) { thrown = e; }

        Logger.SetFileStoreLogPath(path);
        Logger.LogMessage("scan started");
        Logger.LogException(thrown);

        // The file is written by the logger's background thread, so it is polled until three lines
        // are there.
        var lines = Wait.Until(() => File.ReadAllLines(path), l => l.Length >= 3);
        File.Delete(path);
        Assert.Equal(3, lines.Length);
        Assert.EndsWith(" : scan started", lines[0]);
        Assert.EndsWith(" : Exception : disk full ", lines[1]);
        // The third line comes from the exception and must name the method it was thrown in.
        Assert.Contains(nameof(MessageAndExceptionReachTheLogFileInOrderAsTimestampedLines), lines[2]);
        Assert.All(lines, line => Assert.True(DateTime.TryParse(line.Substring(0, line.IndexOf(" : ")), out _)));
    }

    [Fact]
    public void WriteToAPathThatCannotBeOpenedThrowsNothing()
    {
        // The path lies in a directory that does not exist, so the file cannot be created.
        var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString(), "app.log");

        Logger.LogToFile(path, "lost");

        Assert.False(File.Exists(path));
    }

    [Fact]
    public void DequeueWaitsForEnqueueFromAnotherThreadAndKeepsOrder()
    {
        var queue = new BlockingQueue<int>(2);
        int[] taken = null;
        var consumer = new Thread(() => taken = new[] { queue.Dequeue(), queue.Dequeue() });
        consumer.Start();

        // Nothing is queued yet, so the consumer must still be waiting after 200 ms.
        Assert.False(consumer.Join(200));
        queue.Enqueue(1);
        queue.Enqueue(2);

        Assert.True(consumer.Join(5000));
        Assert.Equal(new[] { 1, 2 }, taken);
    }
}
