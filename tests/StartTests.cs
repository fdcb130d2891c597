/*
 * Checks how Startup's init params become plug-in properties across three starts on one Page. The
 * page address is a non-loopback href carrying a query and a fragment.
 */
using System;
using System.Windows.Browser;
using System.Windows.Controls;
using Xunit;

namespace Zenvanor.Web.Upload.Tests
{
    public class StartTests
    {
        [Fact]
        public void StartupRegistersPluginWithItsInitParams()
        {
            using (var page = new Page(href: "http://example.test:81/app/index.html?x=1#top"))
            {
                var plugin = page.Start("url=upload,extensions=Images:JPG;png,forbidExtensions=exe");
                Assert.Same(plugin, HtmlPage.ScriptableObjects["plugin"]);
                Assert.Equal("1.5KB", plugin.SizeFormat(1536));
                Assert.Equal("LayoutRoot", ((Grid)((UserControl)page.App.RootVisual).Content).Name);
                // A relative url is appended after "/../" to the page address, with the query and
                // fragment dropped.
                Assert.Equal("http://example.test:81/app/index.html/../upload", plugin.Url);
                // Without dir, the directory is today's date as yyyy-MM-dd.
                Assert.Equal(DateTime.Now.ToString("yyyy-MM-dd"), plugin.Dir);
                Assert.True(plugin.AutoStart);
                // "Images:JPG;png" splits into a label before the colon and lower-cased
                // extensions. With extensions given, ForbidExtensions stays null.
                Assert.Equal("Images", plugin.ExtensionName);
                Assert.Equal(new[] { "jpg", "png" }, plugin.Extensions);
                Assert.Null(plugin.ForbidExtensions);
                page.Click();
                // The dialog filter repeats the extension patterns on both sides of '|'.
                Assert.Equal("*.jpg;*.png|*.jpg;*.png", page.Filter);

                plugin = page.Start("url=/upload?k=v,dir=docs,autoStrat=false,forbidExtensions=EXE;bat");
                // A rooted url resolves against the page's host and port and keeps its own query.
                Assert.Equal("http://example.test:81/upload?k=v", plugin.Url);
                Assert.Equal("docs", plugin.Dir);
                Assert.False(plugin.AutoStart);
                Assert.Null(plugin.ExtensionName);
                Assert.Null(plugin.Extensions);
                Assert.Equal(new[] { "exe", "bat" }, plugin.ForbidExtensions);

                plugin = page.Start("url=http://other.test/up,extensions=gif,forbidExtensions=Programs:exe");
                Assert.Equal("http://other.test/up", plugin.Url);
                Assert.Equal(new[] { "gif" }, plugin.Extensions);
                // With only forbidExtensions given, its label becomes ExtensionName.
                Assert.Equal("Programs", page.Start("url=u,forbidExtensions=Programs:exe").ExtensionName);
            }
        }
    }
}
