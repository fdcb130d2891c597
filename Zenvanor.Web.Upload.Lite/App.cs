/*
 * A Silverlight application that, on Startup, builds a MainPage from the page's initParams and
 * makes it the root visual.
 */
namespace Zenvanor.Web.Upload.Lite
{
    using System.Windows;

    /// <summary>
    /// 插件的应用程序：启动时以页面的initParams创建MainPage
    /// </summary>
    public class App : Application
    {
        public App()
        {
            this.Startup += this.Application_Startup;
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            this.RootVisual = new MainPage(e.InitParams);
        }
    }
}
