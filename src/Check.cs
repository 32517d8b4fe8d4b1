/*
 * Throws InvalidOperationException when a condition fails, or when the caller is or isn't on the
 * thread that created the dispatcher; the thread checks need ApplicationController.Instance set
 * first.
 */
using System;

namespace Desktop
{
    internal static class Check
    {
        public static void True(bool condition)
        {
            if (!condition)
            {
                throw new InvalidOperationException("Check failed");
            }
        }

        public static void MainThread()
        {
            True(ApplicationController.Instance.Dispatcher.CheckAccess());
        }

        public static void NotMainThread()
        {
            True(!ApplicationController.Instance.Dispatcher.CheckAccess());
        }
    }
}
