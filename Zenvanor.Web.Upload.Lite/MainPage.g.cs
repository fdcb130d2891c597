namespace Zenvanor.Web.Upload.Lite
{
    using System;
    using System.Windows;
    using System.Windows.Controls;

    // What the XAML build generates from MainPage.xaml.
    public partial class MainPage : UserControl
    {
        internal Grid LayoutRoot;

        private bool _contentLoaded;

        public void InitializeComponent()
        {
            if (_contentLoaded) return;
            _contentLoaded = true;
            Application.LoadComponent(this, new Uri("/Zenvanor.Web.Upload.Lite;component/MainPage.xaml", UriKind.Relative));
            this.LayoutRoot = ((Grid)(this.FindName("LayoutRoot")));
        }
    }
}
