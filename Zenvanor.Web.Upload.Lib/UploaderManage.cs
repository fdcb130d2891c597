/*
 * Keeps the live HttpUploader objects keyed by ID and a capped pool of UploadThread work items,
 * and drives them from a DispatcherTimer. Start runs the timer. Each tick drops threads older than
 * three minutes and tops the pool back up to UploadThreadTotal by asking the uploaders for new
 * threads. Uploader cancellation and completion are forwarded to the manager's own Removed and
 * Completed events. After the pool has been empty on three ticks in a row, AllCompleted fires and
 * the timer stops. The totals sum speed, progress and length over every uploader that has a
 * DataManager.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows.Threading;
using Zenvanor.Web.Upload.Lib.Utils;

namespace Zenvanor.Web.Upload.Lib
{
    public class UploaderManage
    {
        /// <summary>
        /// Keyed by each uploader's ID; the timer tick walks its values in enumeration order when
        /// handing out threads.
        /// </summary>
        public Dictionary<string, HttpUploader> Uploaders = new Dictionary<string, HttpUploader>();

        #region Events
        /// <summary>
        /// Adding and Removing act as vetoes: a handler returning false stops the change. With
        /// several handlers attached, only the last one's return value is used.
        /// </summary>
        public event Func<HttpUploader,UploadFile, bool> Adding;
        public event Func<HttpUploader,UploadFile, bool> Removing;
        public event Action<HttpUploader, UploadFile> Removed;
        public event Action<HttpUploader, UploadFile> Completed;
        #endregion
         
        public UploaderManage()
        {
        }
        /// <summary>
        /// If Adding approves, the uploader is stored and its Canceled and Completed events are
        /// forwarded. Dictionary.Add throws on a duplicate ID, before the handlers are attached.
        /// </summary>
        public void Add(HttpUploader uploader)
        {
            if (Adding != null)
            {
                if (!Adding(uploader, uploader.File))
                    return;
            }
            Uploaders.Add(uploader.ID, uploader);

            uploader.Canceled   += new Utils.EventHandler<HttpUploader>(uploader_Canceled);
            uploader.Completed  += new Utils.EventHandler<HttpUploader>(uploader_Completed);
        }

        void uploader_Completed(HttpUploader sender, params object[] args)
        {
            if (Completed != null)
                Completed(sender, sender.File);
        }
        /// <summary>
        /// Removed is raised only here, when an uploader reports cancellation, and not by Remove
        /// itself.
        /// </summary>
        void uploader_Canceled(HttpUploader sender, params object[] args)
        {
            if (Removed != null)
                Removed(sender, sender.File);
        }
        /// <summary>
        /// Returns one of three status messages: no uploader with that id, removed, or vetoed by
        /// Removing.
        /// </summary>
        public string RemoveById(string id)
        {
            var item = Uploaders.Values.FirstOrDefault(o => o.ID == id);
            if (item == null)
                return "已删除或不存在";
            if (Remove(item))
                return "已删除";
            else
                return "未删除";
        }

        /// <summary>
        /// After a veto nothing changes and false is returned; otherwise the uploader leaves the
        /// dictionary before Cancel is called on it.
        /// </summary>
        public bool Remove(HttpUploader uploader)
        {
            if (Removing != null)
            {
                if (!Removing(uploader, uploader.File))
                    return false;
            }
            Uploaders.Remove(uploader.ID);
            uploader.Cancel();
            return true;
        }

        /// <summary>
        /// Rebuilt on every read from the uploaders that currently have a DataManager, so each
        /// total below takes a fresh snapshot.
        /// </summary>
        public DataManage[] DataManagers
        {
            get
            {
                return Arr.Select(Uploaders.Values.Where(o => o.DataManager != null), o => o.DataManager).ToArray();
            }
        }

        public long TotalSpeed
        {
            get
            {
                return DataManagers.Sum(o => o.Speed);
            }
        }

        public long TotalUploaded
        {
            get
            {
                return DataManagers.Sum(o => o.Uploaded);
            }
        }

        public long TotalLength
        {
            get
            {
                // Counts only uploads that have a DataManager, so uploaders still without one add
                // nothing to the total.
                return DataManagers.Sum(o => o.File.Length);
            }
        }

        #region ThreadManager
        public event Utils.EventHandler<UploaderManage, UploadThread> ThreadCreated;
        public List<UploadThread> UploadThreads = new List<UploadThread>();
        /// <summary>
        /// Upper bound on the UploadThread items that CheckThread and the timer tick fill the pool
        /// up to.
        /// </summary>
        public int UploadThreadTotal = 5;

        public event Utils.EventHandler<UploaderManage> AllCompleted;
        /// <summary>
        /// Drops threads whose StartTime is more than three minutes old, then calls creator until
        /// the pool is full or creator returns null; returns true when no threads remain.
        /// RemoveThread takes the same lock again, which Monitor allows on one thread.
        /// </summary>
        public bool CheckThread(Func<UploadThread> creator)
        {
            lock (UploadThreads)
            {
                for (int i = UploadThreads.Count - 1; i > -1; i--)
                {
                    var item = UploadThreads[i];
                    if ((DateTime.Now - item.StartTime).TotalMinutes > 3)
                    {
                        RemoveThread(UploadThreads[i]);
                    }
                }
            }

            while (UploadThreads.Count < UploadThreadTotal)
            {
                var item = creator.Invoke();
                if (item == null)
                {
                    break;
                }
                else
                {
                    lock (UploadThreads)
                    {
                        UploadThreads.Add(item);
                    }
                    if (ThreadCreated != null)
                        ThreadCreated(this, item);
                }
            }
            return UploadThreads.Count == 0;
        }
        /// <summary>
        /// The thread is disposed after it has left the list, outside the lock.
        /// </summary>
        public void RemoveThread(UploadThread thread)
        {
            lock (UploadThreads)
            {
                UploadThreads.Remove(thread);
            }
            thread.Dispose();
        }

        /// <summary>
        /// Walks backwards so removals do not shift the indexes still to visit.
        /// </summary>
        public void RemoveAllThread(string uploaderID)
        {
            lock (UploadThreads)
            {
                for (int i = UploadThreads.Count - 1; i > -1; i--)
                {
                    var item = UploadThreads[i];
                    if (item.UploaderID == uploaderID)
                    {
                        RemoveThread(item);
                    }
                }
            }
        }
        public void Stop()
        {
            this.timer.Stop();
        }
        /// <summary>
        /// The timer is created only once and later calls restart it. new TimeSpan(10) is ten
        /// ticks, so Tick fires about as often as the dispatcher allows.
        /// </summary>
        public void Start()
        {
            if (this.timer == null)
            {
                timer = new DispatcherTimer();
                timer.Tick += new EventHandler(this.uploadUploaders);
                timer.Interval = new TimeSpan(10);
                timer.Start();
            }
            else
            {
                timer.Start();
            }
        }
        DispatcherTimer timer;
        /// <summary>
        /// Counts consecutive ticks that ended with an empty pool; any tick with threads resets it
        /// to zero.
        /// </summary>
        int completeCount = 0;
        void uploadUploaders(object sender, EventArgs arg)
        {
            lock (UploadThreads)
            {
                for (int i = UploadThreads.Count - 1; i > -1; i--)
                {
                    var item = UploadThreads[i];
                    if ((DateTime.Now - item.StartTime).TotalMinutes > 3)
                    {
                        RemoveThread(UploadThreads[i]);
                    }
                }
            }

            // Each pass takes at most one new thread, from the first uploader in enumeration order
            // that yields one, and then starts the enumeration again. With UploadThreadTotal 5 and
            // 2 live threads, up to three passes run; a pass that yields no thread ends the loop.
            while (UploadThreads.Count < UploadThreadTotal)
            {
                bool isGetItem = false;

                foreach (var uploader in Uploaders.Values)
                {
                    // A listed entry waits until its file is chosen again.
                    if (uploader.File.FileInfo == null) continue;
                    bool isActive = false;
                    var item = uploader.CreateUploadThread(out isActive);
                    if (item != null)
                    {
                        isGetItem = true;
                        lock (UploadThreads)
                        {
                            UploadThreads.Add(item);
                        }
                        if (ThreadCreated == null)
                            break;
                        ThreadCreated(this, item);
                        break;
                    }
                }
                if (!isGetItem)
                    break;
            }

            // The first two empty ticks only count; on the third in a row AllCompleted fires and
            // the timer stops.
            if (UploadThreads.Count == 0)
            {
                completeCount ++;
                /*
                 * 因为我们获取线程是在 完全检出了所有文件的所有块，如果其中有一些是存在的
                 * 那么就不会有任何线程生成。连续几次不生成线程，则表示全部检查完成
                 */
                if(completeCount > 2)
                {
                    if(AllCompleted != null)
                        AllCompleted(this);
                    Stop();
                }
            }
            else
            {
                completeCount = 0;
            }
        }
        #endregion
    }
    /// <summary>
    /// Pairs a byte buffer with its offset in the file; Dispose only drops the buffer reference.
    /// </summary>
    public class DataBlock : IDisposable
    {
        public byte[] Data;
        public long Position;
        public DataBlock(long pos,byte[] data)
        {
            this.Position = pos;
            this.Data = data;
        }

        #region IDisposable 成员

        public void Dispose()
        {
            Data = null;
            
        }

        #endregion
    }
}
