// Stand-in for the Silverlight runtime: System.Windows.Input.
using System;

namespace System.Windows.Input
{
    public class MouseButtonEventArgs : EventArgs
    {
    }

    public delegate void MouseButtonEventHandler(object sender, MouseButtonEventArgs e);
}
