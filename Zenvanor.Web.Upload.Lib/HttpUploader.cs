/*
 * Drives one file's upload as a state machine that the upload manager polls through
 * CreateUploadThread. In Waitting it sends a check request whose reply builds the DataManage. Then
 * it hands out one block per poll as an upload request. When blocks run out and none of its
 * requests are in flight, it checks again, and it completes once the check leaves nothing to send.
 * Server replies arrive on request threads and are posted to the context captured at construction
 * before state, messages or events change.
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
using System.Windows.Threading;
using Zenvanor.Web.Upload.Lib.Utils;

namespace Zenvanor.Web.Upload.Lib
{
    public class HttpUploader
    {
        public static int UploadThreadTotal = 30;
        public event Action<HttpUploader, double, long, long> OnProgress;
        public UploaderManage UploaderManager;
        public Localization Localize;
        public event Utils.EventHandler<HttpUploader> Canceled;
        [ScriptableMember]
        public string ID { get; set; }
        [ScriptableMember]
        public UploadFile File { get; set; }
        [ScriptableMember]
        public float Percent { get { return DataManager == null ? 0 : DataManager.Percent; } }
        [ScriptableMember]
        public long Uploaded { get { return DataManager == null ? 0 : DataManager.Uploaded; } }
        public BreakUploader Option;
        public event Utils.EventHandler<HttpUploader> StateChanged;
        public event Utils.EventHandler<HttpUploader> Completed;
        private DispatcherTimer timer;
        private string _message;
        private SynchronizationContext sync = SynchronizationContext.Current;
        public string Message
        {
            get { return _message; }
            set { if (_message == value) return; _message = value; UpdateMessage(); }
        }
        public UploadState State { get { return _state; } protected set { if (_state == value) return; _state = value; UpdateMessage(); } }
        /// <summary>
        /// Message and State setters skip equal values, while this writes both fields and raises
        /// StateChanged only once.
        /// </summary>
        void setState(UploadState state, string msg)
        {
            _state = state; _message = msg;
            UpdateMessage();
        }
        UploadState _state = UploadState.Waitting;
        void UpdateMessage()
        {
            if (StateChanged != null) StateChanged(this, null);
            sync.Post(o => { }, null);
        }

        public HttpUploader(BreakUploader option, UploaderManage threadManager, Localization localize, UploadFile file)
        {
            Option = option;
            ID = file.MD5Code;
            UploaderManager = threadManager;
            Localize = localize;
            File = file;
            // A file known only from the server list has no local data yet, so its progress comes
            // from the saved values in UploadFile instead of a check request.
            if (file.FileInfo == null) setBreakState();
        }

        public void Cancel()
        {
            Stop();
            int tries = 0;
            Action<object> cancel = null;
            cancel = f =>
            {
                // Waits for this uploader's requests to leave the manager, retrying every 100 ms.
                // The first 21 attempts may retry and the 22nd gives up with a message, so the
                // wait is about two seconds at most.
                if (tries++ > 20) { MessageBox.Show(string.Format(Localize.cancelFailed, File.Name, Localize.button_cancel, Localize.button_cancel)); return; }
                foreach (var item in UploaderManager.UploadThreads.ToArray())
                {
                    if (item.UploaderID == ID) { Utils.Timer.SetTimeout<object>(this, 100, cancel); return; }
                }
                // Only when no request of this uploader remains is the server asked to delete the
                // stored data. A reply of exactly "OK" stops the uploader and raises Canceled;
                // anything else shows the reply or a fallback text.
                var deleter = new UploadThread(ID, Option.Url, string.Format("cmd=delete&dir={0}&code={1}", HttpUtility.UrlEncode(Option.Dir), File.MD5Code));
                deleter.StartRequest(o =>
                    {
                        var request = (HttpWebRequest)o.AsyncState;
                        var response = HttpWebRequestEx.GetResponseText(request, o);
                        sync.Post(callback =>
                        {
                            if (response == "OK")
                            {
                                Message = string.Format(Localize.deleteSuccess, File.Name);
                                Stop();
                                if (Canceled != null) Canceled(this);
                            }
                            else
                            {
                                MessageBox.Show(string.Format(Localize.cancelFailed, File.Name, Localize.button_cancel, string.IsNullOrEmpty(response) ? "未知" : response));
                            }
                        }, null);
                    }, deleter.Request);
            };
            cancel(this);
        }

        public void Stop()
        {
            UploaderManager.RemoveAllThread(ID);
            State = UploadState.Stop;
            if (timer != null) timer.Stop();
            File.Close();
            AbortThreads();
        }

        public void AbortThreads()
        {
            var threads = UploaderManager.UploadThreads.ToArray();
            Arr.ForEach(threads, o =>
            {
                if (o.UploaderID == ID)
                {
                    try
                    {
                        o.Request.Abort();
                    }
                    catch
                    {
                    }
                }
            });
        }

        public void Continue()
        {
            // An entry without local data needs the user to choose the file again. The new file is
            // accepted only when its MD5Code matches, so data from a different file is not
            // appended.
            if (File.FileInfo == null)
            {
                var dialog = new OpenFileDialog();
                dialog.Filter = string.Format("{0}|*{1}|{2} (*.*)|*.*", File.Name, Path.GetExtension(File.Name), Localize.allFile);
                if (dialog.ShowDialog() != true) return;
                var newFile = new UploadFile(dialog.File, dialog.File.Name);
                if (newFile.MD5Code != File.MD5Code) { MessageBox.Show(string.Format(Localize.fileNotMatche, File.Name)); return; }
                File = newFile;
                Start();
                return;
            }
            Start();
        }

        private void stopTimer()
        {
            if (timer != null) timer.Stop();
        }

        public void Pause()
        {
            // Setting Pause first makes CreateUploadThread return null and report inactive before
            // this uploader's requests are removed and aborted.
            setState(UploadState.Pause, Localize.button_suspend);
            UploaderManager.RemoveAllThread(ID);
            AbortThreads();
        }

        void SetComplete()
        {
            Stop();
            // Forces the count to the total so that Percent reads 100 and the message shows the
            // full size.
            DataManager.UploadedBlockCount = DataManager.BlockCount;
            setState(UploadState.Complete, formatMessage(Localize.complete));
            sync.Post(o =>
            {
                if (Completed != null) Completed(this, UploadState.Complete);
            }, null);
        }

        /// <summary>
        /// Only Pause and Stop return to Waitting, where the manager's next poll sends a fresh
        /// check. Other states are left unchanged.
        /// </summary>
        public void Start()
        {
            if (State == UploadState.Pause || State == UploadState.Stop)
                setState(UploadState.Waitting, null);
        }

        UploadThread startUpload()
        {
            return checkFileByCode(checkFileCallback);
        }

        private void checkFileCallback(bool isSuccess)
        {
            if (isSuccess)
            {
                if (DataManager.IsComplete())
                {
                    SetComplete();
                }
                else
                {
                    setState(UploadState.Uploading, DataManager.GetProgressMessage(Localize.progress));
                }
                updateProgress();
                return;
            }
            Stop();
            Message = Localize.checkError;
        }

        public DataManage DataManager;

        /// <summary>
        /// Called by the manager to obtain the next request; active reports whether this
        /// uploader is still active.
        /// </summary>
        public UploadThread CreateUploadThread(out bool active)
        {
            // Checking counts as active but yields no request, so the manager keeps this uploader
            // while the check reply is pending.
            active = State == UploadState.Waitting || State == UploadState.Checking || State == UploadState.Uploading;
            if (State == UploadState.Waitting) return startUpload();
            if (State == UploadState.Uploading)
            {
                var block = DataManager.GetWaitUploadBlock();
                if (block == null)
                {
                    // While blocks are still in flight it waits. Only when none remain does it
                    // re-check, so the server's reply supplies any blocks that were not accepted.
                    if (UploaderManager.UploadThreads.Any(o => o.UploaderID == ID)) return null;
                    return startUpload();
                }
                return createUploadThread(block);
            }
            return null;
        }

        UploadThread createUploadThread(DataBlock block)
        {
            // Each block is sent as a raw octet-stream body. The query carries the file code, the
            // total size, the block's Position and its byte count.
            var ut = new UploadThread(ID, Option.Url, string.Format("cmd=upload&dir={0}&code={1}&size={2}&pos={3}&dataLength={4}", HttpUtility.UrlEncode(Option.Dir), File.MD5Code, File.Length, block.Position, block.Data.Length));
            ut.Data = block;
            ut.Request.ContentType = "application/octet-stream";
            ut.StartRequest(httpResponseCallback, ut, ut.Data.Data);
            return ut;
        }

        void httpResponseCallback(IAsyncResult asynchronousResult)
        {
            var th = (UploadThread)asynchronousResult.AsyncState;
            var feedback = HttpWebRequestEx.GetResponseText(th.Request, asynchronousResult);
            sync.Post(o =>
            {
                try
                {
                    UploaderManager.RemoveThread(th);
                }
                catch
                {
                }
                // Empty or ERROR: replies neither count the block nor re-queue it, so such a block
                // is sent again only if a later check lists it as missing. A DELETED reply stops
                // the uploader.
                if (!string.IsNullOrEmpty(feedback) && !feedback.StartsWith("ERROR:"))
                {
                    if (feedback == "OK")
                    {
                        DataManager.CompleteOnce();
                    }
                    else if (feedback == "DELETED")
                    {
                        Stop(); return;
                    }
                    else
                    {
                        throw new Exception("未知错误");
                    }
                }
                Message = DataManager.GetProgressMessage(Localize.progress);
                updateProgress();
            }, null);
        }

        UploadThread checkFileByCode(Action<bool> callback)
        {
            setState(UploadState.Checking, Localize.checking);
            var checker = new UploadThread(ID, Option.Url, string.Format("cmd=check&dir={0}&code={1}&size={2}&name={3}", HttpUtility.UrlEncode(Option.Dir), File.MD5Code, File.Length, HttpUtility.UrlEncode(File.Name)));
            checker.StartRequest(o =>
            {
                var request = (HttpWebRequest)o.AsyncState;
                var response = HttpWebRequestEx.GetResponseText(request, o);
                sync.Post(s =>
                {
                    if (string.IsNullOrEmpty(response))
                    {
                        callback(false);
                    }
                    else if (response.StartsWith("ERROR:"))
                    {
                        var msg = response.Replace("ERROR:", "");
                        if (!string.IsNullOrEmpty(msg)) MessageBox.Show(msg);
                        callback(false);
                    }
                    else
                    {
                        // A success reply has three '|' parts: block size, next block and a comma
                        // list of missing blocks that may be empty. For example, "1000|5|2,3"
                        // resumes at block 5 and afterwards resends blocks 2 and 3.
                        var resArr = response.Split('|');
                        List<long> lackBlocks = null;
                        if (resArr[2] != "")
                        {
                            var blocksStr = resArr[2].Split(',');
                            lackBlocks = Arr.ToList(Arr.Select(blocksStr, pos => long.Parse(pos)));
                        }
                        DataManager = new DataManage(Localize, int.Parse(resArr[0]), long.Parse(resArr[1]), lackBlocks, File);
                        callback(true);
                    }
                    // The checker is removed here once its reply is handled, whatever the outcome.
                    // The manager receives it from the return value.
                    try
                    {
                        UploaderManager.RemoveThread(checker);
                    }
                    catch
                    {
                    }
                }, null);
            }, checker.Request);
            return checker;
        }

        void setBreakState()
        {
            DataManager = new DataManage(Localize, File);
            // checkFileCallback may set Uploading or complete the file. The lines after it
            // overwrite the state and put the saved upload time in the message.
            checkFileCallback(true);
            var updatetime = string.Format(Localize.updateTime, File.UploadTime);
            if (!DataManager.IsComplete()) setState(UploadState.Waitting, updatetime);
            else
            {
                setState(UploadState.Complete, updatetime);
            }
        }

        void updateProgress()
        {
            if (OnProgress != null)
                OnProgress(this, DataManager.Percent, DataManager.Uploaded, File.Length);
        }

        string formatMessage(string msg)
        {
            // Passes the same values as GetProgressMessage except the remaining time, so a format
            // may use {0} to {3}.
            return string.Format(msg, Common.SizeFormat(DataManager.UploadedBlockCount * DataManager.BlockSize), Common.SizeFormat(DataManager.File.Length), DataManager.SpeedStr, DataManager.Percent);
        }
    }
}
