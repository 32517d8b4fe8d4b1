/*
 * A WPF application that exits only when Shutdown is called, not when its windows close.
 */
using System.Windows;

namespace Desktop
{
    public class WpfApplication : Application
    {
        public WpfApplication()
        {
            ShutdownMode = ShutdownMode.OnExplicitShutdown;
        }
    }
}
