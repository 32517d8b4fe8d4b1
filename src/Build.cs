using System;
using System.Globalization;
using System.Reflection;
using System.IO;
using System.Management;
using System.Text;

namespace Desktop
{
    public class Build
    {
        public static string GetVersion()
        {
            return Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }

        public static string GetLocale()
        {
            return CultureInfo.CurrentCulture.Name;
        }

        internal static string GetTinyUserAgent()
        {
            return $"Jaltetra{(IsDevBuild() ? "-Debug" : "")}/Windows v{Assembly.GetExecutingAssembly().GetName().Version}";
        }

        private static string GetUserAgent(string suffix)
        {
            return $"{GetTinyUserAgent()} (Windows {Environment.OSVersion.Version}; {suffix})";
        }

        public static string GetMiscUserAgent()
        {
            return GetUserAgent("Misc");
        }

        public static string GetApiUserAgent()
        {
            return GetUserAgent("API");
        }

        public static int GetBuildNumber()
        {
            return GetBuildNumber(Assembly.GetExecutingAssembly().GetName().Version);
        }

        public static int GetBuildNumber(Version version)
        {
            Check.True(version.Major <= 99 && version.Minor <= 99 && version.Build <= 99 &&
                       version.Revision <= 99);
            return version.Major * 1000000 + version.Minor * 10000 + version.Build * 100 +
                   version.Revision;
        }

        public static bool IsDevBuild()
        {
#if DEBUG
            return true;
#else
            return false;
#endif
        }

        public static string GetMakeAndModel()
        {
            var strings = new[] { "Manufacturer", "Model", "NumberOfProcessors", "TotalPhysicalMemory" };
            StringBuilder sb = new StringBuilder("");

            try {
                using (ManagementClass mc = new ManagementClass("Win32_ComputerSystem"))
                using (ManagementObjectCollection moc = mc.GetInstances()) {
                    if (moc.Count != 0) {
                        foreach(ManagementObject mo in moc) using (mo) {
                            foreach (var s in strings) {
                                var prop = "";
                                try { prop = mo[s].ToString(); }
                                catch(Exception) { prop = "error"; }
                                sb.Append($" {s}: '{prop}'");
                            }
                        }
                    }
                }
            }
            catch(Exception) { }
            return sb.ToString().Trim();
        }

        public static string GetBaseDataPath()
        {
            var baseName = "Jaltetra";

            if (IsDevBuild())
            {
                baseName += "Dev";
            }

            if (Properties.Settings.Default.UseLocalServer)
            {
                baseName += "Local";
            }

            var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                baseName);

            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            return path;
        }
    }
}
