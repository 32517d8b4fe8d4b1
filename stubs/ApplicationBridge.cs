/*
 * Stand-in for ApplicationBridge, the native application core that Logging forwards to: each
 * message is written as one line to standard error.
 */
using System;
using System.IO;

public static class ApplicationBridge
{
    public static void Log(int level, string filePath, int lineNumber, string functionName, string message)
    {
        Console.Error.WriteLine($"[{level}] {Path.GetFileName(filePath)}:{lineNumber} {functionName}: {message}");
    }
}
