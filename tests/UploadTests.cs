/*
 * Covers whole uploads end to end. Chosen files reach the server in blocks, and selection rules
 * filter what is added. A refused check stops the uploader with the server's reason. When the
 * server already holds some blocks, only the rest are sent.
 */
using System.IO;
using System.Linq;
using System.Net.Http;
using Xunit;

namespace Zenvanor.Web.Upload.Tests
{
    public class UploadTests
    {
        [Fact]
        public void ChosenFilesArriveWholeInBlocks()
        {
            using (var page = new Page(1024))
            {
                var plugin = page.Start("url=upload,dir=docs");
                var allCompleted = false;
                plugin.UploaderManager.AllCompleted += (m, a) => allCompleted = true;
                // 20*1024+100 bytes make 21 blocks of 1024, the last one 100 bytes. small.txt adds
                // one more, giving the 22 upload lines checked at the end.
                var big = page.WriteFile("big.bin", 20 * 1024 + 100);
                var small = page.WriteFile("small.txt", 100, 2);
                page.Click(big, small);
                var uploader = plugin.UploaderManager.Uploaders.Values.First();
                string progress = null;
                // progress keeps the latest in-progress message. The wait ends once one was seen
                // and every file completed.
                page.Run(() => (progress = (uploader.Message ?? "").StartsWith("上传中") ? uploader.Message : progress) != null && allCompleted);
                // 20580 bytes / 1024 = 20.097, shown as 20.1KB.
                Assert.Matches(@"^上传中\.\.\.  [\d.]+KB/20\.1KB , [\d.]+(KB|M)/秒      剩余时间: \d+秒$", progress);
                Assert.Equal("上传完毕\t20.1KB", uploader.Message);
                // Both files together: 20*1024+100 plus 100.
                Assert.Equal(20 * 1024 + 200, plugin.UploaderManager.TotalLength);
                Assert.Equal(20 * 1024 + 200, plugin.UploaderManager.TotalUploaded);
                Assert.Equal(File.ReadAllBytes(big), File.ReadAllBytes(page.Stored("docs", "big.bin")));
                Assert.Equal(File.ReadAllBytes(small), File.ReadAllBytes(page.Stored("docs", "small.txt")));
                Assert.Equal(new[] { "onCompleted big.bin", "onCompleted small.txt" }, page.Calls.Where(o => o.StartsWith("onCompleted")).OrderBy(o => o));
                // The third field of an onProgress call is the percent, parsed under the invariant
                // culture.
                var percents = page.Calls.Where(o => o.StartsWith("onProgress big.bin")).Select(o => double.Parse(o.Split(' ')[2])).ToArray();
                Assert.True(percents.Length > 10);
                // Progress never goes backwards and ends at 100.
                Assert.Equal(percents.OrderBy(o => o), percents);
                Assert.Equal(100, percents.Last());
                Assert.Equal(22, page.ServerLines("upload docs").Length);
            }
        }

        [Fact]
        public void ChoosingFilesFollowsTheRules()
        {
            using (var page = new Page())
            {
                var plugin = page.Start("url=upload,dir=docs,autoStrat=false,forbidExtensions=exe;bat");
                page.Click(page.WriteFile("setup.EXE", 10), page.WriteFile("a.txt", 10));
                // The extension check ignores case, and one forbidden file rejects the whole
                // selection, so a.txt is not added either.
                Assert.Contains("MessageBox []: 不能上传exe,bat类型的文件！", page.Output.ToString());
                Assert.Empty(page.Calls);
                page.Click(page.WriteFile("a.txt", 10));
                // Same length and seed as a.txt, so same content and code. The copy is dropped
                // without an onAdd call.
                page.Click(page.WriteFile("copy of a.txt", 10));
                page.Answers["onAdd"] = false;
                // b.txt reaches onAdd, but the false answer keeps it out of the list.
                page.Click(page.WriteFile("b.txt", 10, 2));
                Assert.Equal(new[] { "onAdd a.txt", "onAdd b.txt" }, page.Calls);
                Assert.Equal(new[] { "a.txt" }, plugin.UploaderManager.Uploaders.Values.Select(o => o.File.Name));
                // With autoStrat=false nothing is sent, not even a check.
                page.UI.Run(null, System.TimeSpan.FromMilliseconds(300));
                Assert.Empty(page.ServerText);
            }
        }

        [Fact]
        public void RefusedCheckShowsTheReasonAndStops()
        {
            using (var page = new Page())
            {
                // "../x" leaves the storage folder, so the server refuses the check.
                var plugin = page.Start("url=upload,dir=../x");
                page.Click(page.WriteFile("a.txt", 10));
                var uploader = plugin.UploaderManager.Uploaders.Values.Single();
                page.Run(() => uploader.State == Lib.UploadState.Stop);
                Assert.Contains("MessageBox: dir leaves the storage folder", page.Output.ToString());
                Assert.Equal(plugin.Localize.checkError, uploader.Message);
                Assert.Empty(page.ServerLines("upload"));
            }
        }

        [Fact]
        public void CheckReplySendsOnlyTheMissingBlocks()
        {
            using (var page = new Page(1024))
            {
                // 5*1024-10 = 5110 bytes: five blocks, the last 1014 bytes.
                var path = page.WriteFile("part.bin", 5 * 1024 - 10);
                var bytes = File.ReadAllBytes(path);
                var code = new Lib.Utils.UploadFile(new FileInfo(path), "part.bin").MD5Code;
                var done = new Lib.Utils.UploadFile(new FileInfo(page.WriteFile("done.bin", 10, 3)), "done.bin");
                using (var http = new HttpClient())
                {
                    var query = page.Url + "upload?dir=docs&size=" + bytes.Length + "&code=";
                    // A fresh check replies block size 1024, next block 0, no gaps.
                    Assert.Equal("1024|0|", http.GetStringAsync(query + code + "&cmd=check&name=part.bin").Result);
                    // Storing blocks 0, 1 and 3 leaves gap 2 and next block 4.
                    foreach (var pos in new[] { 0, 1, 3 })
                    {
                        var content = new ByteArrayContent(bytes, pos * 1024, 1024);
                        Assert.Equal("OK", http.PostAsync(query + code + "&cmd=upload&dataLength=1024&pos=" + pos, content).Result.Content.ReadAsStringAsync().Result);
                    }
                    var doneQuery = page.Url + "upload?dir=docs&size=10&code=" + done.MD5Code;
                    http.GetStringAsync(doneQuery + "&cmd=check&name=done.bin").Wait();
                    // done.bin is stored whole beforehand, so the plug-in's later check gets next
                    // -1 and sends nothing for it.
                    http.PostAsync(doneQuery + "&cmd=upload&dataLength=10&pos=0", new ByteArrayContent(File.ReadAllBytes(done.FileInfo.FullName))).Wait();
                }
                page.Start("url=upload,dir=docs");
                page.Click(path, done.FileInfo.FullName);
                page.Run(() => page.Calls.Count(o => o.StartsWith("onCompleted")) == 2);
                Assert.Contains("check docs " + code + " -> 1024|4|2", page.ServerLines("check"));
                Assert.Contains("check docs " + done.MD5Code + " -> 1024|-1|", page.ServerLines("check"));
                // Past the four direct posts, the plug-in sends only blocks 2 and 4.
                Assert.Equal(new[] { "2", "4" }, page.ServerLines("upload").Skip(4).Select(o => o.Split(' ')[3]).OrderBy(o => o));
                Assert.Equal(bytes, File.ReadAllBytes(page.Stored("docs", "part.bin")));
            }
        }
    }
}
