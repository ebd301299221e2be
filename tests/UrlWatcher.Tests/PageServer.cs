/*
 * Serves a settable page over HTTP on a free loopback port and counts its fetches, so tests can
 * change what a watched address returns between checks. Serve re-arms the listener before
 * answering, so each request reads Body as it stands at that moment and adds one to Hits. Dispose
 * closes the listener, which ends that chain.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace UrlWatcher.Tests
{
    /// <summary>
    /// Serves Body as the watched page on 127.0.0.1 and counts its fetches.
    /// </summary>

    public class PageServer : IDisposable
    {
        public string Body = "";
        public int Hits;
        public readonly string Url;
        private readonly HttpListener listener = new HttpListener();

        public PageServer()
        {
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            string root = "http://127.0.0.1:" + ((IPEndPoint)free.LocalEndpoint).Port + "/";
            free.Stop();
            // The random 8-character path makes each server's address unique, and since the prefix
            // is the root, any path gets Body.
            Url = root + Guid.NewGuid().ToString("N").Substring(0, 8);
            listener.Prefixes.Add(root);
            listener.Start();
            listener.BeginGetContext(Serve, null);
        }

        private void Serve(IAsyncResult ar)
        {
            HttpListenerContext ctx;
            try { ctx = listener.EndGetContext(ar); }
            catch (Exception) { return; } // closed
            listener.BeginGetContext(Serve, null);
            // Serve runs on a pool thread while tests read Hits, hence the atomic increment.
            Interlocked.Increment(ref Hits);
            byte[] b = Encoding.UTF8.GetBytes(Body);
            ctx.Response.ContentLength64 = b.Length;
            ctx.Response.OutputStream.Write(b, 0, b.Length);
            ctx.Response.Close();
        }

        public void Dispose() { listener.Close(); }
    }
}
