/*
 * A serializable list of open windows, each with its window state, maximize flag, bounds and
 * identifiers, stored as XML in application settings.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Configuration;
using System.Windows.Forms;

namespace Desktop
{
    [System.Configuration.SettingsSerializeAs(System.Configuration.SettingsSerializeAs.Xml)]
    [System.Serializable()]
    public class WindowState
    {
        public List<OpenWindow> OpenWindows = new List<OpenWindow>();

        [System.Configuration.SettingsSerializeAs(System.Configuration.SettingsSerializeAs.Xml)]
        [System.Serializable()]
        public class OpenWindow
        {
            public FormWindowState State;
            public bool RestoreToMaximized;
            /// <summary>
            /// New entries start at the top-left corner with a size of 1024 by 700.
            /// </summary>
            public Point Location = new Point(0, 0);
            public Size Size = new Size(1024, 700);
            public string ObjectId;
            public string SecretPath;
            public string UserId;
        }
    }
}
