using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Selnevel.Tests
{
    /// <summary>
    /// A one-handler HTTP server on 127.0.0.1 at a free port, for tests of the protocol classes.
    /// </summary>
    public sealed class LoopbackServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly Func<HttpListenerRequest, string> handler;
        public int Port { get; }
        public string LastQuery { get; private set; }

        public LoopbackServer(Func<HttpListenerRequest, string> handler)
        {
            this.handler = handler;
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            listener.Prefixes.Add("http://127.0.0.1:" + Port + "/");
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        private void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); } catch { return; }
                LastQuery = context.Request.Url.PathAndQuery;
                byte[] body = Encoding.UTF8.GetBytes(handler(context.Request));
                context.Response.ContentLength64 = body.Length;
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
