/*
 * xUnit tests of the library's rules: the file fingerprint (MD5 plus length), Arr's join and range
 * helpers, size and timespan formatting, timers pumped by the UIThread stub, and the order in
 * which DataManage hands out blocks. Each file is written to a fresh temp path and wrapped in an
 * UploadFile, which the test closes when done.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows.Threading;
using Xunit;
using Zenvanor.Web.Upload.Lib;
using Zenvanor.Web.Upload.Lib.Utils;

namespace Zenvanor.Web.Upload.Tests
{
    public class LibraryRuleTests
    {
        static string Write(byte[] bytes)
        {
            var path = Path.Combine(Path.GetTempPath(), "zwu-" + Guid.NewGuid().ToString("N"));
            File.WriteAllBytes(path, bytes);
            return path;
        }

        static string Code(byte[] bytes)
        {
            // Builds an UploadFile over the bytes just to read MD5Code, then closes it.
            var file = new UploadFile(new FileInfo(Write(bytes)), "f");
            var code = file.MD5Code;
            file.Close();
            return code;
        }

        [Fact]
        public void FingerprintFollowsContentAndLength()
        {
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", MD5Core.GetHashString(Encoding.ASCII.GetBytes("abc")));
            // The code is the hex MD5 of the content, then "_", then the byte length; "abc" is 3
            // bytes, so it ends in "_3".
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72_3", Code(Encoding.ASCII.GetBytes("abc")));
            // 1,500,000 seeded random bytes: equal content gives an equal code, and flipping one
            // bit of the last byte changes it, so the hash reaches the file's end.
            var big = new byte[1500000];
            new Random(7).NextBytes(big);
            var code = Code(big);
            Assert.Equal(code, Code((byte[])big.Clone()));
            Assert.EndsWith("_1500000", code);
            big[big.Length - 1] ^= 1;
            Assert.NotEqual(code, Code(big));
        }

        [Fact]
        public void ArrJoinsAndBuilds()
        {
            var items = new object[] { "a", "", null, "b" };
            // By default and with true, Join drops both null and empty items. With false it keeps
            // the empty item but still drops null, giving "a,,b" from four items. With a prefix
            // and suffix, the empty item becomes "[]" and null is dropped.
            Assert.Equal("a,b", Arr.Join(items, ","));
            Assert.Equal("a,b", Arr.Join(items, ",", true));
            Assert.Equal("a,,b", Arr.Join(items, ",", false));
            Assert.Equal("[a];[];[b]", Arr.Join(items, ";", "[", "]"));
            var numbers = new[] { 1, 2, 3 };
            Assert.Equal("1,2,3", Arr.ToDelimitedString(numbers));
            Assert.Equal("1|2|3", Arr.ToDelimitedString(numbers, "|"));
            Assert.Equal("'1','2','3'", Arr.ToDelimitedStringQuote(numbers, "'"));
            Assert.Equal("\"1\";\"2\";\"3\"", Arr.ToDelimitedString(numbers, ";", "\""));
            // BuildArrByInt covers both ends of the range and is empty when start exceeds end. A
            // format string is applied to each number, and a null format gives plain ToString. An
            // array of formats gives a two-dimensional array indexed by number, then format.
            Assert.Equal(new[] { 3, 4, 5 }, Arr.BuildArrByInt(3, 5));
            Assert.Empty(Arr.BuildArrByInt(5, 3));
            Assert.Equal(new[] { "007", "008" }, Arr.BuildArrByInt(7, 8, "{0:D3}"));
            Assert.Equal(new[] { "1", "2" }, Arr.BuildArrByInt(1, 2, (string)null));
            Assert.Equal(new[,] { { "1", "01" }, { "2", "02" } }, Arr.BuildArrByInt(1, 2, new[] { "{0}", "{0:D2}" }));
        }

        [Fact]
        public void SizesAndTimespansFormat()
        {
            // Invariant culture fixes "." as the decimal mark. KB is the smallest unit, with at
            // most one decimal, so 150 bytes is 150/1024 ≈ 0.146, which gives "0.1KB".
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            Assert.Equal("0KB", Common.SizeFormat(0));
            Assert.Equal("0.1KB", Common.SizeFormat(150));
            Assert.Equal("1.5KB", Common.SizeFormat(1536));
            Assert.Equal("1KB", Common.SizeFormat(1024));
            Assert.Equal("1.5M", Common.SizeFormat(1572864));
            Assert.Equal("2.5G", Common.SizeFormat(2684354560));
            var localize = new Localization();
            Assert.Equal("59秒", localize.FormatTimespan(59));
            // 3599 seconds is 59.98 minutes, which rounds to "60分" rather than moving up to hours.
            Assert.Equal("60分", localize.FormatTimespan(3599));
            Assert.Equal("2小时", localize.FormatTimespan(7200));
            Assert.Equal("120天", localize.FormatTimespan(86400 * 120));
        }

        [Fact]
        public void TimersRunTheirCount()
        {
            // Timers tick only while ui.Run pumps. The setup is posted so that it runs with the
            // UIThread as SynchronizationContext.Current, which DispatcherTimer requires.
            // SetInterval's last argument caps the ticks at 3, and 200 ms leaves room for all of
            // them.
            var ui = new UIThread();
            int once = 0, thrice = 0;
            ui.Post(o =>
            {
                Lib.Utils.Timer.SetTimeout(this, 1, x => once++);
                Lib.Utils.Timer.SetInterval(this, 1, x => thrice++, 3);
            }, null);
            ui.Run(null, TimeSpan.FromMilliseconds(200));
            Assert.Equal(1, once);
            Assert.Equal(3, thrice);
        }

        [Fact]
        public void BlocksGoFromBeginThenGaps()
        {
            var file = new UploadFile(new FileInfo(Write(Encoding.ASCII.GetBytes("0123456789"))), "f");
            // The arguments mirror the upload server's check reply: block size 4, resume position
            // 2 and gap list {0}. Ten bytes make ceil(10/4) = 3 blocks. Only block 1 counts as
            // uploaded, so Percent is 1/3, shown as 33.3.
            var data = new DataManage(new Localization(), 4, 2, new List<long> { 0 }, file);
            Assert.Equal(3, data.BlockCount);
            Assert.Equal(1, data.UploadedBlockCount);
            Assert.Equal(33.3f, data.Percent);
            Assert.False(data.IsComplete());
            // Blocks are handed out from the resume position first; the last block is short ("89",
            // 2 bytes), then the gap at position 0 follows.
            var last = data.GetWaitUploadBlock();
            Assert.Equal(2, last.Position);
            Assert.Equal("89", Encoding.ASCII.GetString(last.Data));
            var gap = data.GetWaitUploadBlock();
            Assert.Equal("0123", Encoding.ASCII.GetString(gap.Data));
            Assert.Null(data.GetWaitUploadBlock());
            // IsComplete is already true once every block has been handed out, before any
            // CompleteOnce call.
            Assert.True(data.IsComplete());
            data.CompleteOnce();
            data.CompleteOnce();
            Assert.Equal(10, data.Uploaded);
            Assert.Equal(100, data.Percent);
            // A resume position of -1 with no gaps means the server already has every block.
            Assert.True(new DataManage(new Localization(), 4, -1, null, file).IsComplete());
            file.Close();
        }
    }
}
