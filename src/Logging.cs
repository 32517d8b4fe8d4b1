/*
 * Each method forwards a message to the host's ApplicationBridge.Log with a numeric level, plus
 * the caller's member name, file path and line, which the compiler fills in through the
 * caller-info attributes. Callers normally pass only the message, because passing the optional
 * arguments replaces the caller information. The Exception overloads also send the error to App
 * Center Crashes before logging it at level 3.
 */
using Microsoft.AppCenter.Crashes;
using System;
using System.Runtime.CompilerServices;

namespace Desktop
{
    class Logging
    {
        public class NonFatalException : Exception
        {
            public NonFatalException(Exception inner) : base(null, inner) { }
        }

        /// <summary>
        /// The ordinals 0 to 3 match the integers passed by Data, Info, Warn and Error; NoCommit
        /// passes 4, which no member here has.
        /// </summary>
        public enum Level
        {
            Data,
            Info,
            Warn,
            Error
        }

        public static void Info(string message, [CallerMemberName] string functionName = "", [CallerFilePath] string filePath = "", [CallerLineNumber] int lineNumber = 0)
        {
            ApplicationBridge.Log((int)Level.Info, filePath, lineNumber, functionName, message);
        }

        public static void Warn(string message, [CallerMemberName] string functionName = "", [CallerFilePath] string filePath = "", [CallerLineNumber] int lineNumber = 0)
        {
            ApplicationBridge.Log((int)Level.Warn, filePath, lineNumber, functionName, message);
        }

        public static void Error(string message, [CallerMemberName] string functionName = "", [CallerFilePath] string filePath = "", [CallerLineNumber] int lineNumber = 0)
        {
            ApplicationBridge.Log((int)Level.Error, filePath, lineNumber, functionName, message);
        }

        public static void Data(string message, [CallerMemberName] string functionName = "", [CallerFilePath] string filePath = "", [CallerLineNumber] int lineNumber = 0)
        {
            ApplicationBridge.Log((int)Level.Data, filePath, lineNumber, functionName, message);
        }

        public static void NoCommit(string message, [CallerMemberName] string functionName = "", [CallerFilePath] string filePath = "", [CallerLineNumber] int lineNumber = 0)
        {
            ApplicationBridge.Log(4, filePath, lineNumber, functionName, message);
        }

        // Reports the exception to crash tracking, then logs it wrapped as a non-fatal exception.
        public static void Exception(Exception e, [CallerMemberName] string functionName = "", [CallerFilePath] string filePath = "", [CallerLineNumber] int lineNumber = 0)
        {
            Crashes.TrackError(e);
            // The raw exception is tracked, but the logged text comes from the wrapper's ToString,
            // which includes the inner exception.
            e = new NonFatalException(e);
            ApplicationBridge.Log((int)Level.Error, filePath, lineNumber, functionName, "Exception: " + e);
        }
        /// <summary>
        /// This overload is chosen when the argument's static type is already NonFatalException, so
        /// it is tracked and logged without a second wrapper.
        /// </summary>
        public static void Exception(NonFatalException e, [CallerMemberName] string functionName = "", [CallerFilePath] string filePath = "", [CallerLineNumber] int lineNumber = 0)
        {
            Crashes.TrackError(e);
            ApplicationBridge.Log((int)Level.Error, filePath, lineNumber, functionName, "Exception: " + e);
        }
    }
}
