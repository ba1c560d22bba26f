// Stand-in for Unity's UnityEngine.Networking (UnityWebRequest, DownloadHandler): the request goes through
// System.Net.Http on a background task, and the coroutine that yields Send() waits until it is done.
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        public byte[] data { get; internal set; } = new byte[0];
        public string text { get { return System.Text.Encoding.UTF8.GetString(data); } }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
        public override bool isDone { get { return webRequest.isDone; } }
    }

    public class UnityWebRequest
    {
        static readonly HttpClient m_Client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
        volatile bool m_Done;

        public string url { get; private set; }
        public DownloadHandler downloadHandler { get; private set; } = new DownloadHandler();
        // Unity 2017: error and isError tell of a failed connection, not of an HTTP status.
        public string error { get; private set; }
        public bool isError { get { return error != null; } }
        public bool isDone { get { return m_Done; } }

        public static UnityWebRequest Get(string Uri)
        {
            return new UnityWebRequest { url = Uri.Contains("://") ? Uri : "http://" + Uri };  // Unity assumes http:// without a scheme
        }

        public AsyncOperation Send()
        {
            Task.Run(async () =>
            {
                try
                {
                    using (HttpResponseMessage Response = await m_Client.GetAsync(url))
                    {
                        downloadHandler.data = await Response.Content.ReadAsByteArrayAsync();
                    }
                }
                catch (Exception Ex)
                {
                    error = Ex is TaskCanceledException ? "Request timeout" : Ex.Message;
                }
                m_Done = true;
            });
            return new UnityWebRequestAsyncOperation { webRequest = this };
        }
    }
}
