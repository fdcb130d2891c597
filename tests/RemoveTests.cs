/*
 * Covers removing, pausing and continuing uploads through the plug-in's script methods, each on a
 * fresh Page. RemoveUploader replies with a status string, and a false onRemove answer vetoes the
 * removal. Continuing a listed entry only goes ahead once the chosen file matches its code.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using Xunit;

namespace Zenvanor.Web.Upload.Tests
{
    public class RemoveTests
    {
        [Fact]
        public void PageScriptRemovesUploadsUnlessVetoed()
        {
            using (var page = new Page(1024))
            {
                // Init params are comma-separated key=value pairs.
                var plugin = page.Start("url=upload,dir=docs");
                page.Click(page.WriteFile("done.bin", 10, 2));
                page.Run(() => page.Calls.Contains("onCompleted done.bin"));
                page.Click(page.WriteFile("big.bin", 200 * 1024));
                var big = plugin.UploaderManager.Uploaders.Values.Single(o => o.File.Name == "big.bin");
                // With 1024-byte blocks, big.bin has 200 blocks. Waiting for three of them leaves
                // it mid-upload when the removal is tried.
                page.Run(() => page.ServerLines("upload docs " + big.ID).Length >= 3);
                page.Answers["onRemove"] = false;
                Assert.Equal("未删除", page.OnUI(() => plugin.RemoveUploader(big.ID)));
                // After the veto the server must keep receiving blocks, more than three further
                // upload lines, so the upload was not stopped.
                var sent = page.ServerLines("upload").Length;
                page.Run(() => page.ServerLines("upload").Length > sent + 3);
                page.Answers["onRemove"] = true;
                // Copied first because each removal changes the Uploaders dictionary.
                foreach (var uploader in plugin.UploaderManager.Uploaders.Values.ToArray())
                {
                    Assert.Equal("已删除", page.OnUI(() => plugin.RemoveUploader(uploader.ID)));
                    page.Run(() => page.Calls.Contains("onRemoved " + uploader.File.Name));
                    // The server logs each delete as "delete dir id -> OK", and the stored file
                    // must be gone.
                    Assert.Contains("delete docs " + uploader.ID + " -> OK", page.ServerLines("delete"));
                    Assert.False(File.Exists(page.Stored("docs", uploader.File.Name)));
                }
                // An unknown ID gets a third reply rather than failing.
                Assert.Equal("已删除或不存在", page.OnUI(() => plugin.RemoveUploader("nosuchid")));
                Assert.Empty(plugin.UploaderManager.Uploaders);
                // The server's list command for docs returns an empty body once every upload is
                // removed.
                Assert.Equal("", new HttpClient().GetStringAsync(page.Url + "upload?cmd=list&dir=docs").Result);
            }
        }

        [Fact]
        public void PausedUploadContinuesToTheEnd()
        {
            using (var page = new Page(1024))
            {
                var plugin = page.Start("url=upload,dir=docs");
                var path = page.WriteFile("big.bin", 100 * 1024);
                page.Click(path, page.WriteFile("other.bin", 100 * 1024, 2));
                var big = plugin.UploaderManager.Uploaders.Values.Single(o => o.File.Name == "big.bin");
                page.Run(() => page.ServerLines("upload docs " + big.ID).Length >= 3);
                page.OnUI(() => { big.Pause(); return 0; });
                page.Run(() => page.Calls.Contains("onCompleted other.bin"));
                var paused = page.ServerLines("upload docs " + big.ID).Length;
                // Between 3 and 90 of big.bin's 100 blocks shows the pause took effect well before
                // the end.
                Assert.InRange(paused, 3, 90);
                // With a null condition, the UI thread is pumped for 300 ms, and no further blocks
                // may arrive while paused.
                page.UI.Run(null, TimeSpan.FromMilliseconds(300));
                Assert.Equal(paused, page.ServerLines("upload docs " + big.ID).Length);
                // Continue alone does not resend; the manager's Start resumes sending.
                page.OnUI(() => { big.Continue(); plugin.UploaderManager.Start(); return 0; });
                page.Run(() => page.Calls.Contains("onCompleted big.bin"));
                Assert.Equal(File.ReadAllBytes(path), File.ReadAllBytes(page.Stored("docs", "big.bin")));

                // A listed entry continues only with its own file.
                var listedPath = page.WriteFile("listed.bin", 3000, 3);
                // Uploaders are keyed by this code, so the entry listed below can be looked up
                // with it.
                var code = new Lib.Utils.UploadFile(new FileInfo(listedPath), "listed.bin").MD5Code;
                // The entry gives code, size 3000, block size 1024, 0 blocks stored, a time and
                // the name.
                page.OnUI(() => { plugin.InitList(code + "/3000/1024/0/2026-01-02 03:04:05/listed.bin"); return 0; });
                var listed = plugin.UploaderManager.Uploaders[code];
                page.Chosen = new[] { path };
                page.OnUI(() => { listed.Continue(); return 0; });
                // Choosing a different file shows a mismatch message naming the listed file
                // instead of uploading.
                Assert.Contains("MessageBox: 文件不匹配,请重新选择文件:listed.bin", page.Output.ToString());
                page.Chosen = new[] { listedPath };
                page.OnUI(() => { listed.Continue(); plugin.UploaderManager.Start(); return 0; });
                page.Run(() => page.Calls.Contains("onCompleted listed.bin"));
                Assert.Equal(File.ReadAllBytes(listedPath), File.ReadAllBytes(page.Stored("docs", "listed.bin")));
            }
        }

        [Fact]
        public void FailedDeleteNamesFileOperationAndReason()
        {
            using (var page = new Page())
            {
                // "../x" makes the server refuse the directory, and the single listed entry
                // produces one onAdd call.
                var plugin = page.Start("url=upload,dir=../x,getlist=c1/3000/1024/1/2026-01-02 03:04:05/a.bin");
                page.Run(() => page.Calls.Count == 1);
                // The local removal still reports success. The failed server delete then shows a
                // message naming the file and the server's reason.
                Assert.Equal("已删除", page.OnUI(() => plugin.RemoveUploader("c1")));
                page.Run(() => page.Output.ToString().Contains("MessageBox"));
                Assert.Contains("MessageBox: 文件 “a.bin” 取消失败，请重新取消 ！\n ERROR:dir leaves the storage folder", page.Output.ToString());
            }
        }
    }
}
