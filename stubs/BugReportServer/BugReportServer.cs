// Stand-in for the bug-report server that BugReporter posts to: a local HTTP receiver that stores each request in a folder.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace BugReports
{
    /// <summary>
    /// The program is pointed at it through the HTTP proxy setting (HTTP_PROXY, or
    /// HttpClient.DefaultProxy in the same process) set to the URL that Start returns: every plain
    /// HTTP request, whatever host it names, then lands here. Each request is kept as
    /// request_N.headers.txt (request line and headers) and request_N.body.
    /// </summary>
    public class BugReportServer
    {
        private HttpListener _listener;
        private Thread _thread;
        private string _folder;
        private int _count;

        public string Url { get; private set; }

        public int ReceivedCount => _count;

        /// <summary>
        /// Listens on a free port of 127.0.0.1 and returns its URL, e.g. http://127.0.0.1:40123/.
        /// </summary>
        public string Start(string folder)
        {
            _folder = folder;
            Directory.CreateDirectory(folder);

            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            Url = $"http://127.0.0.1:{port}/";
            _listener = new HttpListener();
            // Any host name, since proxied requests carry the address the code names; the wildcard
            // binds every interface, so requests from other machines are turned away in Serve.
            _listener.Prefixes.Add($"http://*:{port}/");
            _listener.Start();
            _thread = new Thread(Serve) { IsBackground = true, Name = "BugReportServer" };
            _thread.Start();
            return Url;
        }

        public void Stop()
        {
            if (_listener == null)
            {
                return;
            }

            _listener.Close();
            _thread.Join();
            _listener = null;
        }

        private void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }

                if (!IPAddress.IsLoopback(context.Request.RemoteEndPoint.Address))
                {
                    context.Response.StatusCode = 403;
                    context.Response.Close();
                    continue;
                }

                Store(context.Request);
                var reply = Encoding.ASCII.GetBytes("OK");
                context.Response.StatusCode = 200;
                context.Response.OutputStream.Write(reply, 0, reply.Length);
                context.Response.Close();
            }
        }

        private void Store(HttpListenerRequest request)
        {
            var n = _count + 1;
            var headers = new StringBuilder();
            headers.Append(request.HttpMethod).Append(' ').Append(request.RawUrl).Append("\r\n");
            foreach (string key in request.Headers.AllKeys)
            {
                headers.Append(key).Append(": ").Append(request.Headers[key]).Append("\r\n");
            }

            File.WriteAllText(Path.Combine(_folder, $"request_{n}.headers.txt"), headers.ToString());
            using (var body = File.Create(Path.Combine(_folder, $"request_{n}.body")))
            {
                request.InputStream.CopyTo(body);
            }

            Interlocked.Increment(ref _count);
        }
    }
}
