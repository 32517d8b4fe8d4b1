/*
 * Sets up the controller, whose dispatcher binds to this thread, before running the main window's
 * message loop until it closes.
 */
using System;
using System.Windows.Forms;

namespace Desktop
{
    internal static class Program
    {
        [STAThread]
        internal static void Main()
        {
            Application.EnableVisualStyles();
            ApplicationController.Instance = new ApplicationController();
            Application.Run(new MainWindow());
        }
    }
}
