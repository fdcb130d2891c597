/*
 * Tracks one file's block-level progress: which blocks remain to send, how many have been sent,
 * and the percent, speed and remaining time derived from them. Blocks are handed out first in
 * order from Begin up to the last block, then from the gap list the server reported. Each block is
 * read from the file's stream at its index times BlockSize.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Zenvanor.Web.Upload.Lib.Utils;

namespace Zenvanor.Web.Upload.Lib
{
    public class DataManage
    {
        public int BlockSize = -1;
        /// <summary>
        /// Next sequential block index to send. A value of -1, or one at or past BlockCount, means
        /// no sequential blocks remain.
        /// </summary>
        public long Begin = -1;
        public long BlockCount;
        public List<long> LackBlocks;
        public UploadFile File;
        public long UploadedBlockCount = -1;
        public Localization Localize;
        public long Uploaded { get { return Math.Min(File.Length, UploadedBlockCount * BlockSize); } }
        public float Percent
        {
            get
            {
                if (BlockCount < 1) return 100;
                // Integer math keeps one decimal: 7 of 30 blocks gives 7000/30 = 233, then 23.3.
                var percent = UploadedBlockCount * 100 * 10 / BlockCount / 10.0;
                return (float)Math.Min(100, Math.Max(0, percent));
            }
        }
        public long Speed
        {
            get
            {
                if (completeTimes.Count == 0) return 0;
                double secondDif = (DateTime.Now - completeTimes[0]).TotalSeconds;
                // Uses the up to 50 newest completions kept by CompleteOnce: their count times
                // BlockSize, divided by the seconds since the oldest one.
                double speed = secondDif == 0 ? 0 : (completeTimes.Count * BlockSize / secondDif);
                return (long)Math.Max(0, speed);
            }
        }
        public string SpeedStr { get { return Common.SizeFormat(Speed); } }
        public string RemainderTime
        {
            get
            {
                var speed = Speed;
                if (speed == 0) return Localize.unknow;
                var remainderSeconds = (BlockCount - UploadedBlockCount) * BlockSize / speed;
                return Localize.FormatTimespan(remainderSeconds);
            }
        }
        List<DateTime> completeTimes = new List<DateTime>();
        public DataManage(Localization localize, int blockSize, long begin, List<long> lackBlocks, UploadFile File)
        {
            Localize = localize;
            BlockSize = blockSize;
            this.File = File;
            // Example: a 2500-byte file with 1000-byte blocks has 3 blocks. The last one, at
            // position 2000, is 500 bytes, which is why Uploaded caps at the file length.
            BlockCount = (long)Math.Ceiling((double)File.Length / BlockSize);
            Begin = begin;
            // A negative begin marks the file complete. Otherwise the blocks below begin count as
            // sent, minus the gaps: begin 10 with gaps 3 and 7 gives 8.
            UploadedBlockCount = begin < 0 ? BlockCount : (begin - (lackBlocks == null ? 0 : lackBlocks.Count));
            LackBlocks = lackBlocks;
        }
        public DataManage(Localization localize, UploadFile File)
            : this(localize, File.BlockSize, File.Uploaded, null, File)
        {
        }
        public void CompleteOnce()
        {
            UploadedBlockCount++;
            lock (completeTimes)
            {
                completeTimes.Add(DateTime.Now);
                while (completeTimes.Count > 50) completeTimes.RemoveAt(0);
            }
        }
        public bool IsComplete()
        {
            if (LackBlocks != null && LackBlocks.Count > 0) return false;
            if (Begin != -1 && Begin < BlockCount) return false;
            return true;
        }
        public DataBlock GetWaitUploadBlock()
        {
            long blockIndex = -1;
            if (Begin < BlockCount)
            {
                blockIndex = Begin;
                Begin++;
            }
            else if (LackBlocks != null && LackBlocks.Count > 0)
            {
                blockIndex = LackBlocks[0];
                LackBlocks.RemoveAt(0);
            }
            if (blockIndex < 0) return null;
            long position = blockIndex * BlockSize;
            File.Stream.Position = position;
            var len = Math.Min(BlockSize, File.Length - position);
            byte[] data = new byte[len];
            File.Stream.Read(data, 0, (int)len);
            return new DataBlock(blockIndex, data);
        }

        public string GetProgressMessage(string format)
        {
            return string.Format(format, Common.SizeFormat(UploadedBlockCount * BlockSize), Common.SizeFormat(File.Length), SpeedStr, Percent, RemainderTime);
        }
    }
}
