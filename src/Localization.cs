using System;
using System.IO;
using System.Text.RegularExpressions;

namespace Desktop
{
    internal static class Localization
    {
        /// <summary>
        /// The text to show; there is no translation catalogue, so it is the text itself.
        /// </summary>
        public static string _(string text)
        {
            return text;
        }

        /// <summary>
        /// Replaces each %(name)s with the property called name of values, for example
        /// Format("Version %(version)s", new { version = "1.0" }) gives "Version 1.0".
        /// </summary>
        public static string Format(string format, object values)
        {
            return Regex.Replace(format, @"%\((\w+)\)s",
                match => Convert.ToString(values.GetType().GetProperty(match.Groups[1].Value).GetValue(values, null)));
        }

        /// <summary>
        /// Absolute path of the embedded editor page.
        /// </summary>
        public static string GetHtmlPath()
        {
            return Path.Combine(Host.EmbeddedWebDir, "desktop.html");
        }
    }
}
