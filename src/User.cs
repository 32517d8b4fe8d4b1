/*
 * Holds one signed-in account's identity, token, folder, socket endpoints and two role flags as
 * plain public fields, so the whole object can be written and read with XmlSerializer.
 */
using System;
using System.Xml.Serialization;


namespace Desktop
{
    [Serializable]
    public class User
    {
        public string UserId;
        public string AuthToken;
        public string DesktopFolderId;
        public string WebSocketUrl;
        public string NotifyWebSocketUrl;
        public bool Employee;
        public bool Tester;
        /// <summary>
        /// XmlSerializer needs a public parameterless constructor; the fields stay null or false
        /// until the stored data fills them.
        /// </summary>
        public User() { }

        public User(
            string userId,
            string authToken,
            string desktopFolderId,
            string webSocketUrl,
            string notifyWebSocketUrl,
            bool employee,
            bool tester)
        {
            UserId = userId;
            AuthToken = authToken;
            DesktopFolderId = desktopFolderId;
            WebSocketUrl = webSocketUrl;
            NotifyWebSocketUrl = notifyWebSocketUrl;
            Employee = employee;
            Tester = tester;
        }
    }
}
