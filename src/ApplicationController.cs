using System;
using System.Threading;
using System.Windows.Forms;

namespace Desktop
{
    internal class ApplicationController
    {
        /// <summary>
        /// Created by Program.Main on the UI thread.
        /// </summary>
        public static ApplicationController Instance { get; set; }

        public readonly FormsDispatcher Dispatcher = new FormsDispatcher();
    }

    /// <summary>
    /// Posts work to the Windows Forms message loop of the thread that created it.
    /// </summary>
    internal class FormsDispatcher
    {
        private readonly Thread _thread = Thread.CurrentThread;
        private readonly Control _control = new Control();

        public FormsDispatcher()
        {
            _control.CreateControl();
        }

        public void InvokeAsync(Action action)
        {
            _control.BeginInvoke(action);
        }

        public bool CheckAccess()
        {
            return Thread.CurrentThread == _thread;
        }
    }
}
