// Stand-in for the Silverlight runtime: System.Windows.Controls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace System.Windows.Controls
{
    public class Control : FrameworkElement
    {
    }

    public class UserControl : Control
    {
        public UIElement Content { get; set; }

        public override object FindName(string name)
        {
            var content = Content as FrameworkElement;
            return base.FindName(name) ?? (content == null ? null : content.FindName(name));
        }
    }

    public class Grid : FrameworkElement
    {
    }

    /// <summary>
    /// The user's choice comes from Choose, set by the host or a test: given the Filter, it
    /// answers the chosen paths, or null for Cancel.
    /// </summary>
    public class OpenFileDialog
    {
        public static Func<string, string[]> Choose;

        public bool Multiselect { get; set; }
        public string Filter { get; set; }
        public FileInfo File { get; private set; }
        public IEnumerable<FileInfo> Files { get; private set; }

        public bool? ShowDialog()
        {
            var paths = Choose == null ? null : Choose(Filter);
            if (paths == null || paths.Length == 0) return false;
            var files = paths.Select(o => new FileInfo(o)).ToArray();
            Files = Multiselect ? files : files.Take(1).ToArray();
            File = files[0];
            return true;
        }
    }
}
