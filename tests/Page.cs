/*
 * Runs an upload server on a free loopback port and opens the page through Browser.Program. A
 * callback records each page-function call in Calls and answers from Answers, and the file dialog
 * is replaced so each click picks the paths in Chosen. Tests construct a Page, call Start to build
 * the app on the UI thread, then drive it with Click and OnUI and wait with Run. Console output,
 * the current culture, the dialog hook and the scriptable objects are all process-wide, so tests
 * run one at a time. Dispose stops the server, restores the console and deletes the temporary
 * root.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Windows.Browser;
using System.Windows.Controls;
using System.Windows.Threading;
using Xunit;
using Zenvanor.Web.Upload.Server;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Zenvanor.Web.Upload.Tests
{
    /// <summary>
    /// A page holding the plug-in, as the host sets it up, beside the server replacement on a free
    /// loopback port: the page's functions record their calls, the dialog answers Chosen.
    /// </summary>
    public sealed class Page : IDisposable
    {
        /// <summary>
        /// Each page gets its own temporary folder. Server storage and written files both live
        /// under it, so Dispose removes them together.
        /// </summary>
        public readonly string Root = Path.Combine(Path.GetTempPath(), "zwu-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Entries read "function fileName", plus the second argument when there is one, e.g.
        /// "onProgress big.bin 50".
        /// </summary>
        public readonly List<string> Calls = new List<string>();
        readonly StringWriter serverLog = new StringWriter();
        /// <summary>
        /// ServerText locks this wrapper while it reads the log.
        /// </summary>
        readonly TextWriter serverWriter;
        public readonly StringWriter Output = new StringWriter();
        /// <summary>
        /// Keyed by page function name. A function with no entry gets null back.
        /// </summary>
        public readonly Dictionary<string, bool> Answers = new Dictionary<string, bool>();
        public readonly string Url;
        public string Filter;
        public string[] Chosen;
        /// <summary>
        /// Replaceable so a test can stand in a new UI thread for a reopened page.
        /// </summary>
        public UIThread UI = new UIThread();
        public Lite.App App;
        readonly UploadServer server;
        /// <summary>
        /// Saved so Dispose can put the real console back after Output has captured it.
        /// </summary>
        readonly TextWriter console = Console.Out;

        public Page(int blockSize = 1024, string href = null)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Url = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/";
            listener.Stop();
            serverWriter = TextWriter.Synchronized(serverLog);
            server = new UploadServer(Url, Path.Combine(Root, "server"), blockSize, serverWriter);
            server.Start();
            Console.SetOut(TextWriter.Synchronized(Output));
            // Invariant culture keeps sizes like "1.5KB" and the parsed progress percents
            // independent of the machine.
            System.Globalization.CultureInfo.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture;
            Browser.Program.OpenPage(href ?? Url + "index.html", (function, a) =>
            {
                var uploader = (Lib.HttpUploader)a[0];
                Calls.Add(function + " " + uploader.File.Name + (a.Length > 1 ? " " + a[1] : ""));
                bool answer;
                // A recorded answer goes back to the plug-in as a boxed bool, otherwise null.
                return Answers.TryGetValue(function, out answer) ? (object)answer : null;
            });
            OpenFileDialog.Choose = filter => { Filter = filter; return Chosen; };
        }

        /// <summary>Starts the plug-in as the host does: App, then Startup with the init params.</summary>
        public Lib.BreakUploader Start(string initParams)
        {
            var parameters = Browser.Program.ParseInitParams(initParams);
            // Cleared so the wait below only ends for the new app, not one from an earlier Start.
            App = null;
            UI.Post(o => { App = new Lite.App(); App.RaiseStartup(parameters); }, null);
            Run(() => App != null && App.RootVisual != null);
            return (Lib.BreakUploader)HtmlPage.ScriptableObjects["plugin"];
        }

        /// <summary>The user clicks the control and chooses these files.</summary>
        public void Click(params string[] paths)
        {
            Chosen = paths;
            // Releasing the mouse on the control's content opens the stubbed dialog. The 0 only
            // satisfies OnUI's result type.
            OnUI(() => { ((UserControl)App.RootVisual).Content.RaiseMouseLeftButtonUp(); return 0; });
        }

        /// <summary>Runs work on the UI thread, as page script or a front end would.</summary>
        public T OnUI<T>(Func<T> work)
        {
            var done = false;
            var result = default(T);
            // done is set only after work returns, and Run pumps the UI thread until then.
            UI.Post(o => { result = work(); done = true; }, null);
            Run(() => done);
            return result;
        }

        public void Run(Func<bool> done, int seconds = 30)
        {
            // On timeout the assertion message lists every recorded call.
            Assert.True(UI.Run(done, TimeSpan.FromSeconds(seconds)), "timed out; calls: " + string.Join("; ", Calls));
        }

        public string WriteFile(string name, int length, int seed = 1)
        {
            var bytes = new byte[length];
            // A fixed seed makes the content repeatable: the same length and seed always give the
            // same bytes, and so the same upload code.
            new Random(seed).NextBytes(bytes);
            // A fresh GUID folder per file lets the same name be written more than once.
            var path = Path.Combine(Root, "files", Guid.NewGuid().ToString("N"), name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, bytes);
            return path;
        }

        public string Stored(string dir, string name)
        {
            return Path.Combine(Root, "server", dir, name);
        }

        /// <summary>What the server printed, one line per request.</summary>
        public string ServerText
        {
            get { lock (serverWriter) return serverLog.ToString(); }
        }

        public string[] ServerLines(string start)
        {
            // Keeps lines starting with the prefix, e.g. "upload docs " plus an ID selects that
            // uploader's blocks.
            return ServerText.Split('\n').Where(o => o.StartsWith(start)).ToArray();
        }

        public void Dispose()
        {
            server.Stop();
            Console.SetOut(console);
            // An IOException here is ignored so a file still in use does not fail the test.
            try { Directory.Delete(Root, true); } catch (IOException) { }
        }
    }
}
