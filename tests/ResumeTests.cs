/*
 * Covers resuming from what the server already stores. A page reopened with getlist lists earlier
 * partial uploads, and choosing the same file again sends only the blocks the server lacks.
 * Progress of listed entries is derived from the entry's fields.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Threading;
using Xunit;

namespace Zenvanor.Web.Upload.Tests
{
    public class ResumeTests
    {
        [Fact]
        public void InterruptedUploadGoesOnWithTheMissingBlocks()
        {
            using (var page = new Page(1024))
            {
                var path = page.WriteFile("big.bin", 40 * 1024);
                page.Start("url=upload,dir=docs");
                page.Click(path);
                page.Run(() => page.ServerLines("upload").Length >= 5);
                // The page is closed part-way; what was in flight still lands.
                var quiet = "";
                // Polls until the server log stays unchanged for 300 ms, so requests already in
                // flight have landed.
                while (quiet != page.ServerText) { quiet = page.ServerText; Thread.Sleep(300); }

                // The new UI thread stands for the reopened page; this Page no longer runs the old
                // one.
                page.UI = new UIThread();
                page.Calls.Clear();
                var plugin = page.Start("url=upload,dir=docs,getlist=true");
                page.Run(() => page.Calls.Count == 1);
                var listed = plugin.UploaderManager.Uploaders.Values.Single();
                Assert.Equal("onAdd big.bin", page.Calls[0]);
                Assert.InRange(listed.Percent, 1, 99);
                page.Click(page.WriteFile("other.bin", 3 * 1024, 2));
                page.Run(() => page.Calls.Contains("onCompleted other.bin"));
                // Another file finishing does not restart the listed entry, which has no file
                // chosen yet.
                Assert.Equal(Lib.UploadState.Waitting, listed.State);

                var before = page.ServerLines("upload").Length;
                // Same default seed and length, so the bytes and code match the interrupted
                // upload.
                page.Click(page.WriteFile("big.bin", 40 * 1024));
                page.Run(() => page.Calls.Contains("onCompleted big.bin"));
                // The second check line carries the reply "blockSize|next|gaps". With 40 blocks,
                // "1024|7|5" means block 5 plus blocks 7 to 39 still have to be sent.
                var reply = page.ServerLines("check docs " + listed.ID)[1].Split(' ').Last().Split('|');
                var missing = reply[2].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Concat(Enumerable.Range(int.Parse(reply[1]), 40 - int.Parse(reply[1])).Select(o => o.ToString()));
                // The fourth field of an upload line is the block position.
                var sent = page.ServerLines("upload").Skip(before).Where(o => o.Contains(listed.ID)).Select(o => o.Split(' ')[3]);
                Assert.Equal(missing.OrderBy(o => o), sent.OrderBy(o => o));
                // At least five of the 40 blocks went before the interruption, so at most 35
                // remain.
                Assert.InRange(sent.Count(), 1, 35);
                Assert.Equal(File.ReadAllBytes(path), File.ReadAllBytes(page.Stored("docs", "big.bin")));
            }
        }

        [Fact]
        public void ListedEntriesShowTheirStoredProgress()
        {
            using (var page = new Page())
            {
                // The middle entry is malformed: it is shown as a message and skipped.
                var plugin = page.Start("url=upload,getlist=c1/3000/1024/1/2026-01-02 03:04:05/a.bin|bad/entry|c2/10/1024/1/2026-01-02 03:04:05/b.bin");
                page.Run(() => page.Calls.Count == 3);
                Assert.Contains("MessageBox: bad/entry", page.Output.ToString());
                Assert.Equal(new[] { "onAdd a.bin", "onAdd b.bin", "onCompleted b.bin" }, page.Calls);
                var a = plugin.UploaderManager.Uploaders["c1"];
                // 3000 bytes in 1024-byte blocks makes 3 blocks, and 1 stored gives 33.3 percent
                // and 1024 uploaded bytes. b.bin's 10 bytes make a single block, so it is complete
                // at 100.
                Assert.Equal(33.3f, a.Percent);
                Assert.Equal(1024, a.Uploaded);
                Assert.Equal(Lib.UploadState.Waitting, a.State);
                // The message is built from the entry's time, down to the minute.
                Assert.Equal("上传时间:2026年01月02日 03:04", a.Message);
                var b = plugin.UploaderManager.Uploaders["c2"];
                Assert.Equal(Lib.UploadState.Complete, b.State);
                Assert.Equal(100, b.Percent);
            }
        }
    }
}
