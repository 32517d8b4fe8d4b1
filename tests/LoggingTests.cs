/*
 * Tests the Logging helpers by redirecting standard error into a string and matching what each
 * call writes. Captured swaps Console.Error for a StringWriter, runs the logging action, and puts
 * the original writer back even if the action throws. Each entry is expected to carry its level
 * number in brackets and the calling file, line and method, and an exception also produces a
 * tracking line.
 */
using System;
using System.IO;
using Xunit;

namespace Desktop.Tests
{
    public class LoggingTests
    {
        private static string Captured(Action log)
        {
            var original = Console.Error;
            var writer = new StringWriter();
            Console.SetError(writer);
            try
            {
                log();
            }
            finally
            {
                Console.SetError(original);
            }
            return writer.ToString();
        }

        [Fact]
        public void EachLevelReachesTheBridgeWithItsNumberAndCaller()
        {
            var output = Captured(() =>
            {
                Logging.Data("d");
                Logging.Info("i");
                Logging.Warn("w");
                Logging.Error("e");
                Logging.NoCommit("n");
            });
            foreach (var (level, message) in new[] { (0, "d"), (1, "i"), (2, "w"), (3, "e"), (4, "n") })
            {
                // Levels run from Data as 0 to NoCommit as 4, and \d+ accepts whatever line number
                // the call sits on.
                Assert.Matches($@"\[{level}\] LoggingTests\.cs:\d+ {nameof(EachLevelReachesTheBridgeWithItsNumberAndCaller)}: {message}\r?\n", output);
            }
        }

        [Fact]
        public void ExceptionIsTrackedAndLoggedWrapped()
        {
            var output = Captured(() => Logging.Exception(new InvalidOperationException("boom")));
            Assert.Contains("Crashes.TrackError: System.InvalidOperationException: boom", output);
            // The logged exception is not the one passed in but a Logging.NonFatalException with
            // the original as its inner exception.
            Assert.Matches(@"\[3\] LoggingTests\.cs:\d+ \S+: Exception: Desktop\.Logging\+NonFatalException: .*---> System\.InvalidOperationException: boom", output);
        }
    }
}
