/*
 * Hosts the upload plugin. It reads the page's init parameters into settings. It fills the
 * uploader list either from a list string or from a server list request, and it lets the user pick
 * files through a dialog. Every file, whether listed or chosen, goes through AddUploader, which
 * keys uploaders by the file's MD5Code so that a re-chosen file resumes its listed entry. Work
 * that finishes on request threads is posted back through the context captured when the object was
 * built.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows;
using System.Windows.Browser;
using System.Windows.Controls;
using Zenvanor.Web.Upload.Lib.Utils;

namespace Zenvanor.Web.Upload.Lib
{
    public class BreakUploader
    {
        public UploaderManage UploaderManager;
        public Localization Localize;
        [ScriptableMember]
        public string SizeFormat(long length)
        {
            return Common.SizeFormat(length);
        }

        public Control Control { get; set; }
        /// <summary>
        /// Captured at construction, so InitList's response callback, which runs on the request's
        /// thread, can post the list parsing back to the thread that built this object.
        /// </summary>
        SynchronizationContext sync = SynchronizationContext.Current;
        public BreakUploader(Control control, IDictionary<string, string> initParams)
        {
            Control = control;
            HtmlPage.RegisterScriptableObject("plugin", this);
            Localize = new Localization();
            UploaderManager = new UploaderManage();
            if (initParams != null)
            {
                ApplyParams(initParams);
            }
        }

        bool _multiselect = true;
        public bool Multiselect { get { return _multiselect; } set { _multiselect = value; } }
        public string[] ForbidExtensions { get; set; }
        public string[] Extensions { get; set; }
        public string ExtensionName { get; set; }
        public string Dir { get; set; }
        public string Url { get; set; }
        public bool AutoStart { get; set; }
        public IDictionary<string, string> Params { get; set; }
        public void ApplyParams(IDictionary<string, string> initParams)
        {
            Params = initParams;
            var url = IDictionaryEx.Get(Params, "url") ?? "";
            url = HttpUtils.ToAbsoluteUrl(url);
            url.ToLower();
            // Without a dir parameter, uploads go to a folder named by the current date in
            // year-month-day form.
            Dir = IDictionaryEx.Get(Params, "dir") ?? DateTime.Now.ToString("yyyy-MM-dd");
            Url = url;
            // Auto start stays on for any value, including a missing one, except the exact text
            // "false" after trimming. The key is read as autoStrat.
            AutoStart = (IDictionaryEx.Get(Params, "autoStrat") ?? "").Trim() != "false";
            var getlist = (IDictionaryEx.Get(Params, "getlist") ?? "").Trim();
            // A getlist value of "true" asks the server for the list. Any other non-empty value is
            // itself parsed as a list string. Both are deferred through a 1 ms timeout instead of
            // running inside ApplyParams.
            if (getlist == "true")
            {
                Utils.Timer.SetTimeout(this, 1, x => InitList());
            }
            else if (!string.IsNullOrEmpty(getlist))
            {
                Utils.Timer.SetTimeout(this, 1, x => InitList(getlist));
            }
            var extensions = (IDictionaryEx.Get(Params, "extensions") ?? "").Trim();
            // An optional label before a colon names the type, and the rest is a lowercased
            // semicolon list. For example, "Images:JPG;png" gives ExtensionName "Images" and
            // Extensions jpg and png. A non-empty extensions value returns here, so
            // forbidExtensions is then ignored.
            if (extensions != "")
            {
                var arr = extensions.Split(':');
                if (arr.Length > 1)
                {
                    ExtensionName = arr[0];
                    Extensions = arr[1].ToLower().Split(';');
                }
                else
                {
                    Extensions = arr[0].ToLower().Split(';');
                }
                return;
            }
            var forbidExtensions = (IDictionaryEx.Get(Params, "forbidExtensions") ?? "").Trim();
            if (forbidExtensions != "")
            {
                var arr = forbidExtensions.Split(':');
                if (arr.Length > 1)
                {
                    ExtensionName = arr[0];
                    ForbidExtensions = arr[1].ToLower().Split(';');
                }
                else
                {
                    ForbidExtensions = arr[0].ToLower().Split(';');
                }
            }
        }

        /// <summary>
        /// Entries are split on '|', and each entry's six '/'-separated fields go positionally to
        /// UploadFile. An entry that is short or fails to parse is shown raw in a message box and
        /// skipped, while the other entries are still added.
        /// </summary>
        public void InitList(string fileStr)
        {
            var liststr = fileStr.Split('|');
            Arr.ForEach(liststr, o =>
            {
                try
                {
                    var arr = o.Split('/');
                    var file = new UploadFile(arr[0], long.Parse(arr[1]), int.Parse(arr[2]), long.Parse(arr[3]), DateTime.Parse(arr[4]), arr[5]);
                    AddUploader(file);
                }
                catch
                {
                    MessageBox.Show(o);
                }
            });
        }

        public void InitList()
        {
            // Asks the server for the stored file list of Dir with cmd=list. A non-empty reply is
            // parsed by the string overload on the captured context, and an empty one is ignored.
            UploadThread uploadThread = new UploadThread("", Url, string.Format("cmd=list&dir={0}", HttpUtility.UrlEncode(Dir)));
            uploadThread.StartRequest(o =>
            {
                var request = (HttpWebRequest)o.AsyncState;
                var response = HttpWebRequestEx.GetResponseText(request, o);
                if (!string.IsNullOrEmpty(response))
                {
                    sync.Post(c => { InitList(response); }, null);
                }
            }, uploadThread.Request);
        }

        [ScriptableMember]
        public string RemoveUploader(string id)
        {
            return UploaderManager.RemoveById(id);
        }

        public void AddUploader(UploadFile file)
        {
            if (UploaderManager.Uploaders.ContainsKey(file.MD5Code))
            {
                // A listed entry takes the file chosen again and goes on.
                var listed = UploaderManager.Uploaders[file.MD5Code];
                // Nothing changes when the listed entry already has a local file or the new one
                // has none, so duplicates from the dialog or the list are dropped.
                if (listed.File.FileInfo != null || file.FileInfo == null) return;
                listed.File = file;
                if (AutoStart) UploaderManager.Start();
                return;
            }
            var hu = new HttpUploader(this, UploaderManager, Localize, file);
            UploaderManager.Add(hu);
            if (AutoStart && hu.File.FileInfo != null)
            {
                UploaderManager.Start();
            }
        }

        public void SelectFile()
        {
            var fileDialog = new OpenFileDialog();
            fileDialog.Multiselect = Multiselect;
            if (Extensions != null)
            {
                // The description and the pattern are the same text, e.g.
                // "*.jpg;*.png|*.jpg;*.png".
                var exts = Arr.Join(Arr.Select(Extensions, o => "*." + o), ";");
                fileDialog.Filter = exts + "|" + exts;
            }
            if (fileDialog.ShowDialog() != true) return;
            // Forbidden types are checked after the dialog closes. If any chosen file's extension,
            // without its dot and lowercased, is in the list, a message names the forbidden types
            // and the whole selection is dropped.
            if (ForbidExtensions != null)
            {
                var forbids =
                    fileDialog.Files.Where(o => ForbidExtensions.Contains(o.Extension.Replace(".", "").ToLower()));
                if (forbids.Count() > 0) { MessageBox.Show(string.Format("不能上传{0}类型的文件！", Arr.Join(ForbidExtensions, ",")), (ExtensionName ?? ""), MessageBoxButton.OK); return; }
            }
            Arr.ForEach(fileDialog.Files, o =>
            {
                var file = new UploadFile(o, o.Name);
                AddUploader(file);
            });
        }
    }
}
