using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Tvsu.Tests
{
    /// <summary>
    /// A HTTP server on 127.0.0.1 that serves the given files, answers HEAD and Range requests,
    /// and 404 for the others. A file named in CutOnce is cut off in the middle the first time it is sent.
    /// </summary>
    class TestHttpServer : IDisposable
    {
        public readonly Dictionary<string, byte[]> Files = new Dictionary<string, byte[]>();
        public readonly HashSet<string> CutOnce = new HashSet<string>();
        public readonly List<string> Requests = new List<string>();
        public readonly string Url;
        private readonly HttpListener listener = new HttpListener();

        public TestHttpServer()
        {
            // Port 0 lets the system pick a free port. It is released again for the HttpListener
            // to take.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            Url = "http://127.0.0.1:" + port + "/";
            free.Stop();
            // for any host name: a TestRelay in front of it hands on requests for others
            listener.Prefixes.Add("http://*:" + port + "/");
            listener.Start();
            // A background thread does not keep the process alive.
            new Thread(Serve) { IsBackground = true }.Start();
        }

        private void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                // GetContext throws once Dispose closes the listener, and that ends the thread.
                try { context = listener.GetContext(); } catch (Exception) { return; }
                // Without the leading '/', the path matches the keys of Files.
                string path = context.Request.Url.AbsolutePath.TrimStart('/');
                string range = context.Request.Headers["Range"];
                // An entry reads like "GET packages/drivers/pkgd/pkgd_2_.xml bytes=0-". The list
                // is locked because the tests read it.
                lock (Requests) Requests.Add(context.Request.HttpMethod + " " + path + (range == null ? "" : " " + range));
                byte[] file;
                if (!Files.TryGetValue(path, out file))
                {
                    context.Response.StatusCode = 404;
                    context.Response.Close();
                    continue;
                }
                // Only open ranges of the form "bytes=N-" are handled: "bytes=100-" sends from
                // byte 100 on, and "bytes=0-" is answered with 200.
                int from = range == null ? 0 : int.Parse(range.Substring("bytes=".Length).TrimEnd('-'));
                context.Response.StatusCode = from > 0 ? 206 : 200;
                context.Response.ContentLength64 = file.Length - from;
                if (context.Request.HttpMethod == "HEAD")
                {
                    context.Response.Close();
                }
                else if (CutOnce.Remove(path))
                {
                    context.Response.OutputStream.Write(file, from, (file.Length - from) / 2);
                    context.Response.OutputStream.Flush();
                    context.Response.Abort();
                }
                else
                {
                    context.Response.OutputStream.Write(file, from, file.Length - from);
                    context.Response.Close();
                }
            }
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
