/*
 * Checks that User and WindowState survive an XML serialization round trip with every asserted
 * field intact. RoundTrip writes a value through XmlSerializer into a string and reads it back as
 * a new instance, so each assertion inspects a freshly built copy rather than the object that was
 * created.
 */
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Xml.Serialization;
using Xunit;

namespace Desktop.Tests
{
    public class RecordTests
    {
        private static T RoundTrip<T>(T value)
        {
            var serializer = new XmlSerializer(typeof(T));
            var writer = new StringWriter();
            serializer.Serialize(writer, value);
            return (T)serializer.Deserialize(new StringReader(writer.ToString()));
        }

        [Fact]
        public void UserAndWindowStateComeBackWhole()
        {
            var user = RoundTrip(new User("u1", "token", "folder", "wss://a/socket", "wss://a/notify", true, false));
            Assert.Equal(new object[] { "u1", "token", "folder", "wss://a/socket", "wss://a/notify", true, false },
                new object[] { user.UserId, user.AuthToken, user.DesktopFolderId, user.WebSocketUrl, user.NotifyWebSocketUrl, user.Employee, user.Tester });

            var state = new WindowState();
            state.OpenWindows.Add(new WindowState.OpenWindow { State = FormWindowState.Maximized, RestoreToMaximized = true, ObjectId = "o1", SecretPath = "s1", UserId = "u1" });
            state.OpenWindows.Add(new WindowState.OpenWindow { Location = new Point(10, 20), Size = new Size(300, 200), ObjectId = "o2" });
            // Both windows must come back, in the order they were added.
            var windows = RoundTrip(state).OpenWindows;
            Assert.Equal(2, windows.Count);
            Assert.Equal((FormWindowState.Maximized, true, "o1", "s1", "u1"),
                (windows[0].State, windows[0].RestoreToMaximized, windows[0].ObjectId, windows[0].SecretPath, windows[0].UserId));
            // The first window never set Location or Size, so (0,0) and 1024x700 are the values it
            // returns with after the round trip; the second window, given no State, comes back
            // Normal.
            Assert.Equal((new Point(0, 0), new Size(1024, 700)), (windows[0].Location, windows[0].Size));
            Assert.Equal((FormWindowState.Normal, new Point(10, 20), new Size(300, 200), "o2"),
                (windows[1].State, windows[1].Location, windows[1].Size, windows[1].ObjectId));
        }
    }
}
