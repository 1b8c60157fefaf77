// Stand-in for the licence server that FLicense asks: a small HTTP server on this machine that
// refuses every key. The host points the add-in's LicenseServer registry setting at it.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace VBEHost
{
    public sealed class LicenseServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private int requests;

        public LicenseServer()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Url = "http://127.0.0.1:" + port + "/";
            listener.Prefixes.Add(Url);
            listener.Start();
            listener.BeginGetContext(Answer, null);
        }

        public string Url { get; }

        /// <summary>How many keys were asked about.</summary>
        public int Requests => requests;

        private void Answer(IAsyncResult result)
        {
            HttpListenerContext context;
            try
            {
                context = listener.EndGetContext(result);
                listener.BeginGetContext(Answer, null);
            }
            catch (Exception)
            {
                return;
            }
            using (var reader = new StreamReader(context.Request.InputStream))
            {
                reader.ReadToEnd();
            }
            Interlocked.Increment(ref requests);
            var body = System.Text.Encoding.ASCII.GetBytes("Refused\r\n");
            context.Response.ContentType = "text/plain";
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
