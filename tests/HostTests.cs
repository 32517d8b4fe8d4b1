/*
 * Tests Host's choice of server addresses: production by default, a proto dictionary when one is
 * set, the local server when that setting is on, and the embedded editor's addresses in a separate
 * AppDomain. It also pins exact host matching in the URL checks and how the proto is saved, read
 * and cleared on disk. Dispose resets the setting and the proto, so each test starts from
 * production.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Xunit;

namespace Desktop.Tests
{
    public class HostTests : IDisposable
    {
        public void Dispose()
        {
            Properties.Settings.Default.UseLocalServer = false;
            Host.Instance.ClearProto();
        }

        private static readonly Dictionary<string, string> Proto = new Dictionary<string, string>
        {
            ["web_base_url"] = "https://web.proto.test",
            ["api_base_url"] = "https://api.proto.test",
            ["cdn_base_url"] = "https://cdn.proto.test",
            ["elements_base_host"] = "elements.proto.test",
        };

        /// <summary>
        /// The order is the one the expected arrays use: web, API, CDN, then elements host.
        /// </summary>
        private static string[] Bases() => new[] { Host.WebBaseUrl, Host.ApiBaseUrl, Host.CdnBaseUrl, Host.ElementsBaseHost };

        [Fact]
        public void ServerChoice()
        {
            Assert.Equal(new[] { "https://jaltetra.com", "https://api.jaltetra.com", "https://jaltetra-cdn.com", "jaltetra-elements.codes" }, Bases());

            Host.Instance.ProtoHost = Proto;
            Assert.Equal(new[] { "https://web.proto.test", "https://api.proto.test", "https://cdn.proto.test", "elements.proto.test" }, Bases());
            Assert.Equal("[web_base_url, https://web.proto.test];[api_base_url, https://api.proto.test];[cdn_base_url, https://cdn.proto.test];[elements_base_host, elements.proto.test]",
                Host.Instance.ProtoDescription);

            Properties.Settings.Default.UseLocalServer = true;
            // The local setting wins over the proto still set; the elements host stays the
            // production one and the data path gains a Local ending.
            Assert.Equal(new[] { "https://jaltetra.codes", "https://api.jaltetra.codes", "https://public.jaltetra.codes", "jaltetra-elements.codes" }, Bases());
            Assert.EndsWith("Local", Build.GetBaseDataPath());

            Properties.Settings.Default.UseLocalServer = false;
            // A proto that lacks a key throws on reading that address instead of falling back to
            // production.
            Host.Instance.ProtoHost = new Dictionary<string, string> { ["web_base_url"] = "https://web.proto.test" };
            Assert.Throws<KeyNotFoundException>(() => Host.ApiBaseUrl);
        }

        [Fact]
        public void UrlTestsMatchAndJustMiss()
        {
            // Each pair sets a match beside a near miss: another domain ending, the path /blobs, a
            // longer top-level name, a prefix with no dot, an added port, and plain http;
            // IsLocalUrl, unlike these, accepts both http and a port.
            Assert.True(Host.IsApiUrl("https://api.jaltetra.com/2/objects"));
            Assert.False(Host.IsApiUrl("https://api.jaltetra.com.other.net/2/objects"));
            Assert.True(Host.IsApiBlobUrl("https://api.jaltetra.com/2/blob/abc"));
            Assert.False(Host.IsApiBlobUrl("https://api.jaltetra.com/2/blobs/abc"));
            Assert.True(Host.IsCdnUrl("https://jaltetra-cdn.com/image.png"));
            Assert.False(Host.IsCdnUrl("https://jaltetra-cdn.community/image.png"));
            Assert.True(Host.IsLocalUrl("http://sub.jaltetra.codes:8080/page"));
            Assert.False(Host.IsLocalUrl("https://notjaltetra.codes/page"));
            Assert.True(Host.IsElementsUrl("https://a.jaltetra-elements.codes/frame"));
            Assert.False(Host.IsElementsUrl("https://jaltetra-elements.codes:8443/frame"));
            Assert.True(Host.IsJaltetraUrl("https://www.jaltetra.com/page"));
            Assert.False(Host.IsJaltetraUrl("http://jaltetra.com/page"));
        }

        [Fact]
        public void ServerEditorUrls()
        {
            // In server mode the editor page and the elements script are expected on the local
            // server's web address even with the local setting off.
            Assert.Equal("https://jaltetra.codes/tools/desktop.html", Host.ReactAppUrl);
            Assert.Equal("https://jaltetra.codes/-/static-script-files?resource_bundle_name=elements_api", Host.ElementsJsUrl);
        }

        [Fact]
        public void EmbeddedEditorUrls()
        {
            // EditorType is read once a process, so the embedded mode runs in a domain of its own.
            var domain = AppDomain.CreateDomain("embedded", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                // The callback runs inside the new domain and hands its strings back through
                // SetData, which GetData reads across the domain boundary.
                domain.DoCallBack(ReadEmbeddedUrls);
                Assert.Equal("file:///" + Path.Combine(Host.EmbeddedWebDir, "desktop.html"), domain.GetData("ReactAppUrl"));
                Assert.Equal("/-/element/api/elements_api.js", domain.GetData("ElementsJsUrl"));
                Assert.Equal("quipelements.com", domain.GetData("ElementsBaseHost"));
            }
            finally
            {
                // Unloading throws away that domain's embedded setting and statics, so the other
                // tests stay in server mode.
                AppDomain.Unload(domain);
            }
        }

        private static void ReadEmbeddedUrls()
        {
            Properties.Settings.Default.UseEmbeddedEditor = true;
            AppDomain.CurrentDomain.SetData("ReactAppUrl", Host.ReactAppUrl);
            AppDomain.CurrentDomain.SetData("ElementsJsUrl", Host.ElementsJsUrl);
            AppDomain.CurrentDomain.SetData("ElementsBaseHost", Host.ElementsBaseHost);
        }

        [Fact]
        public void ProtoDescriptionOnDisk()
        {
            var bytes = Encoding.UTF8.GetBytes("{\"web_base_url\": \"https://web.proto.test\"}");
            Host.Instance.SaveProto(Convert.ToBase64String(bytes));
            // SaveProto writes the base64 text into the proto file, ending in a string tag, and
            // HostData decodes it back to the original bytes.
            Assert.EndsWith("</string>", File.ReadAllText(Host.ProtoFilePath()), StringComparison.Ordinal);
            Assert.Equal(bytes, Host.HostData);

            Host.Instance.ProtoHost = Proto;
            // ClearProto deletes the file and drops both the dictionary and the saved bytes, which
            // leaves the description as "Not Available".
            Host.Instance.ClearProto();
            Assert.False(File.Exists(Host.ProtoFilePath()));
            Assert.Null(Host.Instance.ProtoHost);
            Assert.Null(Host.HostData);
            Assert.Equal("Not Available", Host.Instance.ProtoDescription);

            File.WriteAllText(Host.ProtoFilePath(), "<string>not base64!</string>");
            // Text that is not base64 reads as null, and the read deletes the file.
            Assert.Null(Host.HostData);
            Assert.False(File.Exists(Host.ProtoFilePath()));
        }
    }
}
