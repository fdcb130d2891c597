/*
 * Creates a BreakUploader for this page from the host's init parameters. It then forwards the
 * uploader manager's add, remove, removed and completed events to JavaScript functions, and does
 * the same for the progress of each accepted uploader. Each JavaScript function is looked up by
 * name on the plugin object. The add and remove hooks let script cancel the action by returning
 * false. Releasing the left mouse button on the page content starts file selection.
 */
namespace Zenvanor.Web.Upload.Lite
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using Zenvanor.Web.Upload.Lib;
    using System.Windows.Browser;
    using Zenvanor.Web.Upload.Lib.Utils;

    public partial class MainPage : UserControl
    {
        BreakUploader Uploader;

        public MainPage(IDictionary<string, string> initParams)
        {
            InitializeComponent();

            Uploader = new BreakUploader(this, initParams);

            // Adding and Removing take handlers that return bool, which the OnAdd and OnRemove
            // methods below use to pass on the script's answer.
            Uploader.UploaderManager.Adding += new Func<HttpUploader, UploadFile, bool>(UploaderManager_OnAdd);
            Uploader.UploaderManager.Removing += new Func<HttpUploader, UploadFile, bool>(UploaderManager_OnRemove);
            Uploader.UploaderManager.Removed += new Action<HttpUploader, UploadFile>(UploaderManager_Removed);
            Uploader.UploaderManager.Completed += new Action<HttpUploader, UploadFile>(UploaderManager_Completed);

            this.Content.MouseLeftButtonUp += new MouseButtonEventHandler(Content_MouseLeftButtonUp);
        }

        void UploaderManager_Completed(HttpUploader uploader, UploadFile file)
        {
            // The callback is looked up again on every event, so script can set or replace
            // onCompleted at any time. If it is unset or not a script object, nothing is called.
            var f = HtmlPage.Plugin.GetProperty("onCompleted") as ScriptObject;
            if (f != null)
            {
                f.InvokeSelf(uploader);
            }
        }

        void UploaderManager_Removed(HttpUploader uploader, UploadFile file)
        {
            var f = HtmlPage.Plugin.GetProperty("onRemoved") as ScriptObject;
            if (f != null)
            {
                f.InvokeSelf(uploader);
            }
        }

        private bool UploaderManager_OnRemove(HttpUploader uploader, UploadFile file)
        {
            var f = HtmlPage.Plugin.GetProperty("onRemove") as ScriptObject;
            if (f != null)
            {
                // Only a returned boolean false cancels the removal. Undefined, null or any other
                // result lets it proceed.
                if (false.Equals(f.InvokeSelf(uploader))) { return false; }
            }
            return true;
        }

        private bool UploaderManager_OnAdd(HttpUploader uploader, UploadFile file)
        {
            var f = HtmlPage.Plugin.GetProperty("onAdd") as ScriptObject;
            if (f != null)
            {
                if (false.Equals(f.InvokeSelf(uploader))) { return false; }
            }
            // Progress is subscribed only after the script accepts the add, so a rejected uploader
            // never reports progress.
            uploader.OnProgress += new Action<HttpUploader, double, long, long>(uploader_OnProgress);
            return true;
        }

        void uploader_OnProgress(HttpUploader uploader, double percent, long uploaded, long total)
        {
            var f = HtmlPage.Plugin.GetProperty("onProgress") as ScriptObject;
            if (f != null)
            {
                // The arguments go to script in this order: uploader, percent, bytes uploaded,
                // total bytes.
                f.InvokeSelf(uploader, percent, uploaded, total);
            }
        }

        private void Content_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Uploader.SelectFile();
        }
    }
}
