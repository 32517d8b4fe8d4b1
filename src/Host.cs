/*
 * Decides which server environment the client talks to and derives every base URL and host test
 * from that choice. ServerType prefers the developer setting, then a server description held in
 * Host.Instance.ProtoHost, then production. Each URL property switches on it and, in the proto
 * case, reads a named key from that dictionary. The proto description is also kept in a file in
 * the app data folder, and every read and write of it takes the same static lock. EditorType,
 * fixed at startup, chooses between embedded web files and server-hosted editor and element
 * assets.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace Desktop
{
    internal class Host
    {
        public const string Localhost = "https://jaltetra.codes";
        public const string LocalBaseUrl = "jaltetra.codes";
        public const string LocalApiHost = "https://api.jaltetra.codes";
        public const string LocalS3Host = "https://public.jaltetra.codes";
        public const string LocalElementsHost = "jaltetra-elements.codes";
        /// <summary>
        /// Lazy's default mode builds the single Host only once, even if several threads read
        /// Instance first.
        /// </summary>
        private static readonly Lazy<Host> Lazy = new Lazy<Host>(() => new Host());
        /// <summary>
        /// Static, so one lock guards both the instance field behind ProtoHost and the static file
        /// access in HostData, SaveProto and ClearProto.
        /// </summary>
        private static readonly object ProtoLock = new object();
        /// <summary>
        /// Read once when the type initializes; a change to the setting takes effect only after a
        /// restart.
        /// </summary>
        private static readonly ResourcesType EditorType = Properties.Settings.Default.UseEmbeddedEditor ? ResourcesType.Embedded : ResourcesType.Server;

        /// <summary>
        /// Absolute path of the Web folder beside the executable, used for embedded pages.
        /// </summary>
        public static readonly string EmbeddedWebDir = Path.Combine(Path.GetFullPath(AppDomain.CurrentDomain.BaseDirectory), "Web");

        Dictionary<string, string> _protoHost;
        /// <summary>
        /// Null means no proto environment. ServerType treats any non-null value as selecting it,
        /// and the HostProto branches index it by key, so a missing key throws
        /// KeyNotFoundException.
        /// </summary>
        public Dictionary<string, string> ProtoHost
        {
            get
            {
                lock (ProtoLock) { return _protoHost; }
            }
            set
            {
                lock (ProtoLock) { _protoHost = value; }
            }
        }

        // Read back from disk in case we are a new instance (e.g. after another select)
        public static byte[] HostData
        {
            // Returns the Base64-decoded bytes of the single XML-serialized string in the proto
            // file, or null when the file is absent or unreadable; a failed read also deletes the
            // file.
            get
            {
                lock (ProtoLock)
                {
                    try
                    {

                        var path = ProtoFilePath();
                        if (File.Exists(path))
                        {
                            var fileBytes = File.ReadAllBytes(path);
                            var serializer = new XmlSerializer(typeof(string));
                            using (var stream = new MemoryStream(fileBytes))
                            {
                                var base64 = (string)serializer.Deserialize(stream);
                                return Convert.FromBase64String(base64);
                            }
                        }
                        return null;
                    }
                    catch (Exception ex)
                    {
                        // Delete so a restart will get back to a normal state and not try to deserialize the bad file
                        File.Delete(ProtoFilePath());
                        Logging.Error("Failed to load Proto Host: " + ex.Message);
                        return null;
                    }
                }
            }
        }

        /// <summary>
        /// Reads the shared Instance, not this object, and joins the pairs in their default text
        /// form; for example, {a: 1, b: 2} gives "[a, 1];[b, 2]".
        /// </summary>
        public string ProtoDescription
        {
            get
            {
                if (Instance.ProtoHost != null)
                {
                    return String.Join(";", Instance.ProtoHost);
                }
                return "Not Available";
            }
        }

        public static Host Instance
        {
            get { return Lazy.Value; }
        }

        public static string ProtoFilePath()
        {
            var dir = Desktop.Build.GetBaseDataPath();
            return Path.Combine(dir, "proto.dat");
        }

        /// <summary>
        /// Clears the in-memory host first, then writes the message XML-serialized as one string;
        /// failures are only logged.
        /// </summary>
        public void SaveProto(string hostMessage)
        {
            lock (ProtoLock)
            {
                try
                {
                    _protoHost = null;
                    MemoryStream memoryStream = new MemoryStream();
                    var serializer = new XmlSerializer(typeof(string));
                    serializer.Serialize(memoryStream, hostMessage);
                    memoryStream.Position = 0;
                    File.WriteAllBytes(ProtoFilePath(), memoryStream.ToArray());
                }
                catch (Exception ex)
                {
                    Logging.Error("Failed to save Proto Host: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Resets to no proto environment. File.Delete does nothing when the file is already gone,
        /// and the data folder exists because Build.GetBaseDataPath creates it.
        /// </summary>
        public void ClearProto()
        {
            lock (ProtoLock)
            {
                _protoHost = null;
                File.Delete(ProtoFilePath());
            }
        }

        #region Environments
        #region Setting-controlled Environments

        static bool AreSettingsEnabled()
        {
            return Properties.Settings.Default.UseLocalServer;
        }

        static HostType SettingsSeverType
        {
            get
            {
                if (Properties.Settings.Default.UseLocalServer)
                {
                    return HostType.HostLocal;
                }
                return HostType.HostProduction;
            }
        }
        #endregion

        #region Proto Environment

        static HostType ProtoSeverType
        {
            get
            {
                // This will only matter if we have a valid proto host
                return HostType.HostProto;
            }
        }
        #endregion

        #region Default Environment

        static HostType DefaultServerType
        {
            get
            {
                return HostType.HostProduction;
            }
        }

        #endregion

        /// <summary>
        /// Order matters: the setting overrides any proto host, and production is the fallback.
        /// Example: with the setting off and ProtoHost non-null, the result is HostProto, so
        /// WebBaseUrl returns ProtoHost["web_base_url"].
        /// </summary>
        static HostType ServerType
        {
            get
            {
                if (AreSettingsEnabled())
                {
                    // Developers are picking the server - we assume they know what they are doing
                    return SettingsSeverType;
                }
                if (Instance.ProtoHost != null)
                {
                    // From proto!  Win or we fallback to the default
                    return ProtoSeverType;
                }

                return DefaultServerType;
            }
        }

        public static string ReactAppUrl
        {
            get {
                if (EditorType == ResourcesType.Embedded)
                {
                    return string.Format("file:///{0}",
                        Localization.GetHtmlPath().Replace("\\", "/"));
                }
                return string.Format("{0}/{1}", Localhost, "tools/desktop.html");
            }
        }

        /// <summary>
        /// Embedded mode yields a host-relative path under /-/element/api/, resolved against
        /// whichever page loads it. Server mode yields an absolute URL on the Localhost constant,
        /// whatever ServerType is.
        /// </summary>
        private static string ElementsUrl(string embeddedName, string serverPath) {
            if (EditorType == ResourcesType.Embedded)
            {
                return string.Format("/-/element/api/{0}", embeddedName);
            }
            else
            {
                return string.Format("{0}/{1}", Localhost, serverPath);
            }
        }

        public static string ElementsJsUrl {
            get
            {
                return ElementsUrl("elements_api.js", "-/static-script-files?resource_bundle_name=elements_api");
            }
        }

        public static string ElementsAncillaryJsUrl {
            get
            {
                return ElementsUrl("elements_api_ancillary.js",
                    "-/static-script-files?resource_bundle_name=elements_api_ancillary");
            }
        }

        public static string ElementsCssUrl {
            get {
              return ElementsUrl(
                "elements_api.css",
                "-/static/less/stylesheet/-?less=elements/elements.less&retina=False&mode=normal");
            }
        }

        public static string ElementsCssRetinaUrl {
            get {
              return ElementsUrl(
                "elements_api.css-2x.css",
                "-/static/less/stylesheet/-?less=elements/elements.less&retina=True&mode=normal");
            }
        }

        public static bool IsElementsUrl(string url) {
            Uri uri = new Uri(url);
            if (uri.Scheme != "http" && uri.Scheme != "https")
            {
                return false;
            }
            var base_url = new Uri(string.Format("{0}://{1}/", uri.Scheme, ElementsBaseHost));
            var host = base_url.Host;
            var port = base_url.Port;
            return (uri.Host == host || uri.Host.EndsWith("." + host)) && uri.Port == port;
        }

        /// <summary>
        /// Same host test as IsElementsUrl but against LocalBaseUrl and with no port check, so any
        /// port on the local domain matches; a string that is not an absolute URI throws.
        /// </summary>
        public static bool IsLocalUrl(string url) {
            Uri uri = new Uri(url);
            if (uri.Scheme != "http" && uri.Scheme != "https")
            {
                return false;
            }
            var base_url = new Uri(string.Format("{0}://{1}/", uri.Scheme, LocalBaseUrl));
            var host = base_url.Host;
            return (uri.Host == host || uri.Host.EndsWith("." + host));
        }

        /// <summary>
        /// Production with embedded assets returns a fixed host literal; otherwise the result is
        /// the elements constant or the proto dictionary's elements_base_host.
        /// </summary>
        public static string ElementsBaseHost
        {
            get
            {
                switch (ServerType) {
                    case HostType.HostProduction:
                    case HostType.HostStaging:
                        if (EditorType == ResourcesType.Embedded)
                        {
                            return "quipelements.com";
                        }
                        return LocalElementsHost;

                    case HostType.HostLocal:
                        return LocalElementsHost;

                    case HostType.HostProto:
                        return Instance.ProtoHost["elements_base_host"];

                    default:
                        throw new InvalidOperationException("Invalid host type");
                }
            }
        }

        public static bool IsJaltetraUrl(string url) {
            Uri uri = new Uri(url);
            Uri baseUrl = new Uri(WebBaseUrl);
            string host = uri.Host, baseHost = baseUrl.Host;
            return (uri.Scheme == baseUrl.Scheme) &&
                   (host == baseHost || host.EndsWith("." + baseHost));
        }

        public static string WebBaseUrl
        {
            get
            {
                switch (ServerType) {
                    case HostType.HostProduction:
                        return "https://jaltetra.com";

                    case HostType.HostStaging:
                        return "https://staging.jaltetra.com";

                    case HostType.HostLocal:
                        return Localhost;

                    case HostType.HostProto:
                        return Instance.ProtoHost["web_base_url"];

                    default:
                        throw new InvalidOperationException("Invalid host type");
                }
            }
        }

        /// <summary>
        /// The trailing slash stops a host that merely begins with the base, such as the base
        /// followed by ".other.net", from matching; the bare base URL with no path also fails.
        /// </summary>
        public static bool IsApiUrl(string url)
        {
            return url.StartsWith(ApiBaseUrl + "/");
        }

        public static string ApiBaseUrl
        {
            get
            {
                switch (ServerType) {
                    case HostType.HostProduction:
                        return "https://api.jaltetra.com";

                    case HostType.HostStaging:
                        return "https://api-staging.jaltetra.com";

                    case HostType.HostLocal:
                        return LocalApiHost;

                    case HostType.HostProto:
                        return Instance.ProtoHost["api_base_url"];

                    default:
                        throw new InvalidOperationException("Invalid host type");
                }
            }
        }

        public static bool IsCdnUrl(string url)
        {
            return url.StartsWith(CdnBaseUrl + "/");
        }

        public static string CdnBaseUrl
        {
            get
            {
                switch (ServerType)
                {
                    case HostType.HostProduction:
                    case HostType.HostStaging:
                        return "https://jaltetra-cdn.com";

                    case HostType.HostLocal:
                        return LocalS3Host;

                    case HostType.HostProto:
                        return Instance.ProtoHost["cdn_base_url"];

                    default:
                        throw new InvalidOperationException("Invalid host type");
                }
            }
        }

        /// <summary>
        /// A prefix test on ApiBaseUrl + "/2/blob/", so every match also satisfies IsApiUrl.
        /// </summary>
        public static bool IsApiBlobUrl(string url)
        {
            return url.StartsWith(ApiBaseUrl + "/2/blob/");
        }
        #endregion
    }
}
