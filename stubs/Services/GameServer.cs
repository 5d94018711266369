// Stands in for the game server: an HTTP listener on loopback answering profile requests
// (POST <prefix>profile with form field user_id) with the saved JSON text the host put in Profiles.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Web;

namespace Services
{
    public static class GameServer
    {
        /// <summary>
        /// Save JSON text by user id.
        /// </summary>
        public static readonly ConcurrentDictionary<string, string> Profiles = new ConcurrentDictionary<string, string>();

        private static HttpListener listener;

        public static void Start(int _port)
        {
            Stop();
            listener = new HttpListener();
            listener.Prefixes.Add("http://localhost:" + _port + "/");
            listener.Prefixes.Add("http://127.0.0.1:" + _port + "/");
            listener.Start();
            var started = listener;
            Task.Run(() => Serve(started));
        }

        public static void Stop()
        {
            listener?.Close();
            listener = null;
        }

        private static async Task Serve(HttpListener _listener)
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                Answer(context);
            }
        }

        private static void Answer(HttpListenerContext _context)
        {
            var request = _context.Request;
            string profile = null;
            if (request.HttpMethod == "POST" && request.Url.AbsolutePath == "/profile")
            {
                using var reader = new StreamReader(request.InputStream, Encoding.UTF8);
                var userId = HttpUtility.ParseQueryString(reader.ReadToEnd())["user_id"];
                if (userId != null)
                {
                    Profiles.TryGetValue(userId, out profile);
                }
            }
            var response = _context.Response;
            if (profile == null)
            {
                response.StatusCode = 404;
            }
            else
            {
                var body = Encoding.UTF8.GetBytes(profile);
                response.ContentType = "application/json";
                response.ContentLength64 = body.Length;
                response.OutputStream.Write(body, 0, body.Length);
            }
            response.Close();
        }
    }
}
