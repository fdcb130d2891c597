// Stand-in for the Silverlight runtime: System.Windows (application, message box, elements).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml.Linq;

namespace System.Windows
{
    public enum MessageBoxButton
    {
        OK = 0,
        OKCancel = 1
    }

    public enum MessageBoxResult
    {
        None = 0,
        OK = 1,
        Cancel = 2
    }

    /// <summary>Prints the box on standard output and answers OK.</summary>
    public static class MessageBox
    {
        public static MessageBoxResult Show(string messageBoxText)
        {
            Console.WriteLine("MessageBox: " + messageBoxText);
            return MessageBoxResult.OK;
        }

        /// <summary>
        /// Unlike Silverlight, which shows a modal box and returns the user's choice, this stub
        /// only prints the text and always returns OK, so an OKCancel box never yields Cancel.
        /// </summary>
        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button)
        {
            Console.WriteLine("MessageBox [" + caption + "]: " + messageBoxText);
            return MessageBoxResult.OK;
        }
    }

    public class UIElement
    {
        public event MouseButtonEventHandler MouseLeftButtonUp;

        /// <summary>The user's left click on this element (raised by the host or a test).</summary>
        public void RaiseMouseLeftButtonUp()
        {
            if (MouseLeftButtonUp != null) MouseLeftButtonUp(this, new MouseButtonEventArgs());
        }
    }

    public class FrameworkElement : UIElement
    {
        public string Name { get; set; }

        public virtual object FindName(string name)
        {
            return Name == name ? this : null;
        }
    }

    public class StartupEventArgs : EventArgs
    {
        public IDictionary<string, string> InitParams { get; private set; }

        public StartupEventArgs(IDictionary<string, string> initParams)
        {
            InitParams = initParams;
        }
    }

    public delegate void StartupEventHandler(object sender, StartupEventArgs e);

    public class Application
    {
        public static Application Current { get; private set; }
        public event StartupEventHandler Startup;
        public UIElement RootVisual { get; set; }

        public Application()
        {
            Current = this;
        }

        /// <summary>What the runtime does once the plug-in is loaded (called by the host).</summary>
        public void RaiseStartup(IDictionary<string, string> initParams)
        {
            if (Startup != null) Startup(this, new StartupEventArgs(initParams));
        }

        /// <summary>
        /// Reads the XAML embedded at "/Assembly;component/path" and makes its root's content
        /// element, named by x:Name, the component's Content.
        /// </summary>
        public static void LoadComponent(object component, Uri resourceLocator)
        {
            var parts = resourceLocator.OriginalString.TrimStart('/').Split(new[] { ";component/" }, StringSplitOptions.None);
            var assembly = Assembly.Load(new AssemblyName(parts[0]));
            XElement root;
            using (var stream = assembly.GetManifestResourceStream(parts[1]))
            {
                if (stream == null) throw new IOException("No resource " + resourceLocator);
                root = XElement.Load(stream);
            }
            // Unlike Silverlight's XAML loader, which builds the whole element tree, this stub
            // creates only the root's first child. It takes the type from System.Windows.Controls
            // by the element's name and sets nothing on it but x:Name.
            var content = root.Elements().FirstOrDefault();
            if (content == null) return;
            var type = typeof(Application).Assembly.GetType("System.Windows.Controls." + content.Name.LocalName, true);
            var element = (FrameworkElement)Activator.CreateInstance(type);
            element.Name = (string)content.Attribute(XName.Get("Name", "http://schemas.microsoft.com/winfx/2006/xaml"));
            ((UserControl)component).Content = element;
        }
    }
}
