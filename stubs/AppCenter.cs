/*
 * Stand-in for Microsoft.AppCenter.Crashes, a crash-reporting service, which NuGet here doesn't
 * serve: a tracked error is written as one line to standard error.
 */
using System;

namespace Microsoft.AppCenter.Crashes
{
    public static class Crashes
    {
        public static void TrackError(Exception exception)
        {
            Console.Error.WriteLine($"Crashes.TrackError: {exception.GetType().FullName}: {exception.Message}");
        }
    }
}
