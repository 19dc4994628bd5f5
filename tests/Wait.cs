using System;
using System.Threading;
using Xunit;

// The logger and the scan share static state (the log path, the environment, the result file).
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Reads what a background thread writes, retrying for up to 30 seconds until it is ready.
/// </summary>
internal static class Wait
{
    public static T Until<T>(Func<T> read, Func<T, bool> ready)
    {
        for (var tries = 0; ; tries++)
        {
            try
            {
                var value = read();
                if (ready(value) || tries == 600) return value;
            }
            catch (Exception) when (tries < 600)
            {
            }
            Thread.Sleep(50);
        }
    }
}
