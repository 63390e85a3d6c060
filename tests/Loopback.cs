using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace Tests
{
    /// <summary>A small HTTP server on 127.0.0.1 that hands each request to a handler.</summary>
    static class Loopback
    {
        public static string Start(Action<HttpListenerContext> handler)
        {
            // Binding port 0 lets the system choose a free port, which is read back from
            // LocalEndpoint. The probe then releases it so HttpListener can bind the same number.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            Task.Run(() =>
            {
                while (true)
                {
                    HttpListenerContext context = listener.GetContext();
                    // Each request runs on its own task, so a slow handler does not hold up the
                    // accept loop. Anything the handler throws is dropped.
                    Task.Run(() => { try { handler(context); } catch (Exception) { } });
                }
            });
            return "http://127.0.0.1:" + port + "/";
        }
    }
}
