/*
 * Describes one file to upload: either a local file reached through FileInfo, or a record restored
 * from saved values (code, length, block size, progress, time) that has no FileInfo. The read
 * stream is opened on first use and kept until Close. MD5Code builds an identifying key from the
 * file's head, tail and length unless a code was supplied.
 */
using System;
using System.IO;
using System.Windows.Controls;
using System.Windows.Browser;
namespace Zenvanor.Web.Upload.Lib.Utils
{
    public class UploadFile
    {
        /// <summary>
        /// ScriptableMember exposes Name and Length to browser script.
        /// </summary>
        [ScriptableMember]
        public string Name { get; private set; }

        private FileStream _stream;
        public FileInfo FileInfo;
        /// <summary>
        /// Opens the file read-only on first access and reuses that stream; it needs FileInfo to be
        /// set.
        /// </summary>
        public FileStream Stream { 
            get {
                if (_stream == null)
                {
                    _stream = FileInfo.OpenRead();
                }
                return _stream;
            } 
        }

        private string _md5Code;

        [ScriptableMember]
        public long Length
        {
            get
            {
                // -1 means no stored length, so the local file's size is used; the restore
                // constructor supplies the length instead.
                if (_length <= -1)
                    return FileInfo.Length;

                return _length;
            }
        }
        public DateTime UploadTime = DateTime.Now;
        public long _length = -1;
        public long Uploaded = -1;
        public int BlockSize = -1;
        public UploadFile(FileInfo file,string name)
        {
            this.FileInfo = file;
            this.Name = name;
        }
        /// <summary>
        /// Restores a file from saved values; FileInfo stays null, so Length and MD5Code come from
        /// the arguments.
        /// </summary>
        public UploadFile(string code,long length,int blockSize,long uploaded,DateTime uploadTime,string name)
        {
            this.Name = name;
            this._length = length;
            this.BlockSize = blockSize;
            this.Uploaded = uploaded;
            this.UploadTime = uploadTime;
            this._md5Code = code;
        }
        public string MD5Code
        {
            get
            {
                if (_md5Code == null)
                {
                    // Hashes at most the first and last 1,024,000 bytes. For 1,500,000 bytes:
                    // firstSize 1,024,000 and secondSize 476,000, covering the whole file. For
                    // 3,000,000 the middle 952,000 bytes are skipped. The length suffix tells
                    // apart files whose head and tail match.
                    int limit = 1024000;
                    int firstSize = (int)Math.Min(limit, Stream.Length);//长度不超过limit
                    int secondSize = (int)Math.Min(limit, Math.Max(0, Stream.Length - firstSize));//第二个长度不要超过limit
                    var param = new byte[firstSize + secondSize];//创建一个最大为2个limit大小的块
                    // Moves the shared stream's Position, so other readers of Stream must set it
                    // themselves.
                    Stream.Position = 0L;
                    Stream.Read(param, 0, firstSize);
                    if (secondSize > 0)
                    {
                        Stream.Position = Stream.Length - secondSize;//从后往前读
                        Stream.Read(param, firstSize, secondSize);
                    }
                    _md5Code = MD5Core.GetHashString(param) + "_" + Stream.Length;

                    param = null;//释放掉
                }
                return _md5Code;
            }
        }

        /// <summary>
        /// Nulling the field lets the next Stream access reopen the file.
        /// </summary>
        public void Close()
        {
            if (_stream != null)
            {
                _stream.Close();
                _stream.Dispose();
                _stream = null;
            }
        }
    }
}
