// Replacement for the server-side upload handler that the plug-in sends its files to (cmd=check, upload, list, delete).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;

namespace Zenvanor.Web.Upload.Server
{
    public class UploadServer
    {
        class Upload
        {
            public string Dir;
            public string Code;
            public string Name;
            public string Path;
            public long Length;
            public bool[] Blocks;
            public DateTime UploadTime;
        }

        readonly HttpListener listener = new HttpListener();
        readonly string root;
        readonly int blockSize;
        readonly TextWriter log;
        // Keyed by dir and code; kept while the server runs.
        readonly Dictionary<string, Upload> uploads = new Dictionary<string, Upload>();

        public UploadServer(string prefix, string root, int blockSize, TextWriter log)
        {
            listener.Prefixes.Add(prefix);
            this.root = Path.GetFullPath(root);
            this.blockSize = blockSize;
            this.log = log;
        }

        public static int Main(string[] args)
        {
            int blockSize;
            if (args.Length != 3 || !int.TryParse(args[2], out blockSize) || blockSize < 1)
            {
                Console.Error.WriteLine("usage: UploadServer PREFIX ROOT BLOCKSIZE   e.g. http://127.0.0.1:8090/ /tmp/uploads 65536");
                return 2;
            }
            new UploadServer(args[0], args[1], blockSize, Console.Out).Start();
            Console.WriteLine("listening on " + args[0] + ", storing under " + args[1]);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }

        public void Start()
        {
            Directory.CreateDirectory(root);
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener.Close();
        }

        void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                var query = context.Request.QueryString;
                string reply;
                try
                {
                    reply = Handle(query, context.Request.InputStream);
                }
                catch (Exception e)
                {
                    reply = "ERROR:" + e.Message;
                }
                log.WriteLine(string.Join(" ", new[] { query["cmd"], query["dir"], query["code"], query["pos"] }.Where(o => o != null)) + " -> " + reply);
                var bytes = Encoding.UTF8.GetBytes(reply);
                context.Response.ContentType = "text/plain; charset=utf-8";
                context.Response.ContentLength64 = bytes.Length;
                try
                {
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    context.Response.Close();
                }
                catch (Exception)
                {
                    // The plug-in aborted the request.
                }
            }
        }

        string Handle(System.Collections.Specialized.NameValueCollection query, Stream body)
        {
            var cmd = query["cmd"];
            var dir = query["dir"];
            if (string.IsNullOrEmpty(dir)) return "ERROR:dir is missing";
            var dirPath = Path.GetFullPath(Path.Combine(root, dir));
            if (!dirPath.StartsWith(root + Path.DirectorySeparatorChar)) return "ERROR:dir leaves the storage folder";
            if (cmd == "list")
            {
                return string.Join("|", uploads.Values.Where(o => o.Dir == dir).Select(o => string.Join("/",
                    o.Code, o.Length, blockSize, o.Blocks.Count(b => b),
                    o.UploadTime.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture), o.Name)));
            }
            var code = query["code"];
            if (string.IsNullOrEmpty(code)) return "ERROR:code is missing";
            Upload upload;
            uploads.TryGetValue(Key(dir, code), out upload);
            if (cmd == "delete")
            {
                if (upload != null)
                {
                    uploads.Remove(Key(dir, code));
                    File.Delete(upload.Path);
                }
                return "OK";
            }
            long size;
            if (!long.TryParse(query["size"], out size) || size < 0) return "ERROR:size is missing";
            if (cmd == "check")
            {
                if (upload == null)
                {
                    var name = query["name"];
                    if (string.IsNullOrEmpty(name)) return "ERROR:name is missing";
                    var path = Path.GetFullPath(Path.Combine(dirPath, name));
                    if (Path.GetDirectoryName(path) != dirPath) return "ERROR:name leaves the storage folder";
                    Directory.CreateDirectory(dirPath);
                    File.Create(path).Dispose();
                    upload = new Upload { Dir = dir, Code = code, Name = name, Path = path, Length = size, UploadTime = DateTime.Now, Blocks = new bool[(size + blockSize - 1) / blockSize] };
                    uploads[Key(dir, code)] = upload;
                }
                var begin = Array.LastIndexOf(upload.Blocks, true) + 1;
                var gaps = Enumerable.Range(0, begin).Where(i => !upload.Blocks[i]);
                return blockSize + "|" + (upload.Blocks.All(b => b) ? -1 : begin) + "|" + string.Join(",", gaps);
            }
            if (cmd == "upload")
            {
                if (upload == null) return "DELETED";
                long pos, dataLength;
                if (!long.TryParse(query["pos"], out pos) || pos < 0 || pos >= upload.Blocks.Length) return "ERROR:pos is out of range";
                var data = new MemoryStream();
                body.CopyTo(data);
                if (!long.TryParse(query["dataLength"], out dataLength) || data.Length != dataLength) return "ERROR:the body is not dataLength bytes";
                using (var file = new FileStream(upload.Path, FileMode.OpenOrCreate, FileAccess.Write))
                {
                    file.Position = pos * blockSize;
                    data.WriteTo(file);
                }
                upload.Blocks[pos] = true;
                upload.UploadTime = DateTime.Now;
                return "OK";
            }
            return "ERROR:unknown cmd";
        }

        static string Key(string dir, string code)
        {
            return dir + "\n" + code;
        }
    }
}
