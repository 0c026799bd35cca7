// Stand-in for the public web service that tells a caller its address: a small HTTP server on
// 127.0.0.1 that answers each request with the caller's address.
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

public static class PublicAddressService
{
    static string url;

    /// <summary>Starts the service once and returns its address.</summary>
    public static string Url
    {
        get
        {
            if (url != null) return url;
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    HttpListenerContext context = listener.GetContext();
                    byte[] body = Encoding.UTF8.GetBytes(context.Request.RemoteEndPoint.Address.ToString());
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                }
            }) { IsBackground = true }.Start();
            return url = "http://127.0.0.1:" + port + "/";
        }
    }
}
