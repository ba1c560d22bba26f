// Stand-in for the game maker's key and version server (its KeyRequest.php and Version.php pages):
// HTTP on loopback. It refuses every key request and answers a version check with build 0, which
// no build of the game is older than. Start: dotnet run --project stubs/LicenceServer [-- --port N]
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

public sealed class LicenceServer
{
    public const int es_DefaultPort = 8642;

    readonly HttpListener m_Listener = new HttpListener();

    /// <summary>The game's [Menu]WebsiteHost setting names the server as localhost:Port.</summary>
    public int Port { get; }

    /// <summary>Starts serving at once, on a thread of its own; Port 0 takes a free port (tests).</summary>
    public LicenceServer(int Port = es_DefaultPort)
    {
        if (Port == 0)
        {
            var Probe = new TcpListener(IPAddress.Loopback, 0);
            Probe.Start();
            Port = ((IPEndPoint) Probe.LocalEndpoint).Port;
            Probe.Stop();
        }
        this.Port = Port;
        m_Listener.Prefixes.Add("http://localhost:" + Port + "/");
        m_Listener.Start();
        new Thread(Serve) { IsBackground = true }.Start();
    }

    public void Stop()
    {
        m_Listener.Close();
    }

    void Serve()
    {
        while (m_Listener.IsListening)
        {
            HttpListenerContext Context;
            try
            {
                Context = m_Listener.GetContext();
            }
            catch (Exception)
            {
                return;     // stopped
            }
            string Reply = Answer(Context.Request);
            Console.WriteLine("{0} -> {1}", Context.Request.Url.PathAndQuery, Reply == null ? "404" : Reply.Replace('\n', '|'));
            try
            {
                if (Reply == null)
                {
                    Context.Response.StatusCode = 404;
                    Reply = string.Empty;
                }
                byte[] Data = Encoding.UTF8.GetBytes(Reply);
                Context.Response.ContentType = "text/plain";
                Context.Response.OutputStream.Write(Data, 0, Data.Length);
                Context.Response.Close();
            }
            catch (ObjectDisposedException)
            {
                return;     // stopped while answering: the reply is dropped
            }
            catch (HttpListenerException)
            {
                // the client hung up before the reply: it is dropped
            }
        }
    }

    // The replies in the form the game reads (CMenuManagerSys.Register and CheckNewBuild).
    static string Answer(HttpListenerRequest Request)
    {
        string Page = Request.Url.AbsolutePath;
        if (Page.EndsWith("/KeyRequest.php"))
        {
            return "Invalid customer id\nMG-Sign";     // no key is ever given
        }
        if (Page.EndsWith("/Version.php"))
        {
            // Builds (last, last sub, last big, patchable up to), server code, change log (0: none),
            // session id, online id and reputation, the address the request came from, name used,
            // ban info (0: none); then MG-on and the number of line ends in the reply.
            string[] Lines = { "0 0 0 0", "0", "0", "0 0 0", Request.RemoteEndPoint.Address.ToString(), "0", "0" };
            return string.Join("\n", Lines) + "\nMG-on" + Lines.Length;
        }
        return null;
    }

    public static void Main(string[] Args)
    {
        int Port = es_DefaultPort;
        for (var I = 0; I + 1 < Args.Length; ++I)
        {
            if (Args[I] == "--port")
            {
                Port = int.Parse(Args[I + 1]);
            }
        }
        var Server = new LicenceServer(Port);
        Console.WriteLine("Licence server at localhost:{0} (Ctrl+C stops it)", Server.Port);
        Thread.Sleep(Timeout.Infinite);
    }
}
