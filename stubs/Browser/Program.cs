// Stand-in for the browser page that holds the plug-in and for the Silverlight runtime's start of it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Browser;
using System.Windows.Controls;
using System.Windows.Threading;
using Zenvanor.Web.Upload.Lite;

namespace Zenvanor.Web.Upload.Browser
{
    public static class Program
    {
        static readonly Dictionary<string, bool> answers = new Dictionary<string, bool> { { "onAdd", true }, { "onRemove", true } };

        public static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: Browser PAGE [INITPARAMS]   e.g. http://127.0.0.1:8090/index.html \"url=upload,dir=docs\"");
                return 2;
            }
            OpenPage(args[0], (function, a) =>
            {
                Console.WriteLine(function + " " + Describe(a));
                bool answer;
                return answers.TryGetValue(function, out answer) ? (object)answer : null;
            });
            OpenFileDialog.Choose = filter =>
            {
                Console.WriteLine("OpenFileDialog (Filter: " + filter + "): paths separated by |, an empty line cancels");
                var line = Console.ReadLine();
                return string.IsNullOrEmpty(line) ? null : line.Split('|');
            };

            var ui = new UIThread();
            App app = null;
            ui.Post(o =>
            {
                app = new App();
                app.RaiseStartup(ParseInitParams(args.Length > 1 ? args[1] : ""));
            }, null);
            new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
                {
                    var handled = new ManualResetEventSlim();
                    var command = line;
                    ui.Post(o =>
                    {
                        try { Execute(app, command); }
                        finally { handled.Set(); }
                    }, null);
                    handled.Wait();
                }
                ui.Quit();
            }) { IsBackground = true }.Start();
            while (true)
            {
                try
                {
                    ui.Run(null, Timeout.InfiniteTimeSpan);
                    return 0;
                }
                catch (Exception e)
                {
                    Console.WriteLine("error: " + e.Message);
                }
            }
        }

        /// <summary>
        /// Sets the page's address and defines its functions on the plug-in element; each call of
        /// one goes to pageFunction with the function's name and arguments.
        /// </summary>
        public static void OpenPage(string href, Func<string, object[], object> pageFunction)
        {
            var page = new Uri(href);
            var location = new ScriptObject();
            location.SetProperty("protocol", page.Scheme + ":");
            location.SetProperty("host", page.Authority);
            location.SetProperty("href", href);
            HtmlPage.Window = new ScriptObject();
            HtmlPage.Window.SetProperty("location", location);
            HtmlPage.Plugin = new ScriptObject();
            foreach (var name in new[] { "onAdd", "onRemove", "onRemoved", "onProgress", "onCompleted" })
            {
                var function = name;
                HtmlPage.Plugin.SetProperty(function, new ScriptObject(a => pageFunction(function, a)));
            }
        }

        /// <summary>Silverlight's initParams form: key=value pairs separated by commas.</summary>
        public static Dictionary<string, string> ParseInitParams(string text)
        {
            var result = new Dictionary<string, string>();
            foreach (var pair in text.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var i = pair.IndexOf('=');
                if (i > 0) result[pair.Substring(0, i).Trim()] = pair.Substring(i + 1);
            }
            return result;
        }

        static void Execute(App app, string line)
        {
            var words = line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) return;
            if (words[0] == "click")
            {
                ((UserControl)app.RootVisual).Content.RaiseMouseLeftButtonUp();
            }
            else if (words[0] == "answer" && words.Length == 3 && answers.ContainsKey(words[1]))
            {
                answers[words[1]] = words[2] == "true";
            }
            else if (words[0] == "call" && words.Length > 1)
            {
                object plugin;
                HtmlPage.ScriptableObjects.TryGetValue("plugin", out plugin);
                var arguments = words.Skip(2).ToArray();
                var method = plugin == null ? null : plugin.GetType().GetMethods().FirstOrDefault(m => m.Name == words[1]
                    && m.IsDefined(typeof(ScriptableMemberAttribute)) && m.GetParameters().Length == arguments.Length);
                if (method == null)
                {
                    Console.WriteLine("no scriptable method " + words[1] + " with " + arguments.Length + " argument(s)");
                    return;
                }
                var parameters = method.GetParameters();
                var values = arguments.Select((a, i) => Convert.ChangeType(a, parameters[i].ParameterType, CultureInfo.InvariantCulture)).ToArray();
                Console.WriteLine(method.Invoke(plugin, values));
            }
            else
            {
                Console.WriteLine("commands: click | call NAME [ARGS] | answer onAdd|onRemove true|false | quit");
            }
        }

        /// <summary>
        /// An uploader as page script sees it: ID, File.Name, File.Length and Percent, or ID and
        /// the other arguments (onProgress).
        /// </summary>
        static string Describe(object[] args)
        {
            if (args.Length == 0 || args[0] == null) return "";
            var file = Scriptable(args[0], "File");
            var described = args.Length > 1 ? args.Skip(1)
                : new[] { Scriptable(file, "Name"), Scriptable(file, "Length"), Scriptable(args[0], "Percent") + "%" };
            return string.Join(" ", new[] { Scriptable(args[0], "ID") }.Concat(described).Select(o => o is double ? ((double)o).ToString("0.#", CultureInfo.InvariantCulture) : Convert.ToString(o, CultureInfo.InvariantCulture)));
        }

        static object Scriptable(object target, string name)
        {
            var property = target == null ? null : target.GetType().GetProperty(name);
            return property == null || !property.IsDefined(typeof(ScriptableMemberAttribute)) ? null : property.GetValue(target);
        }
    }
}
