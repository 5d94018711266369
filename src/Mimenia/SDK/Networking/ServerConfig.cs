using System;

namespace Mimenia.SDK.Networking
{
    public static class ServerConfig
    {
        private const string DefaultServer = "http://localhost:8765/";

        /// <summary>
        /// The game server's address from the environment variable GAME_SERVER_URL, ending with "/".
        /// </summary>
        public static string uServer
        {
            get
            {
                var url = Environment.GetEnvironmentVariable("GAME_SERVER_URL");
                if (string.IsNullOrEmpty(url))
                {
                    return DefaultServer;
                }
                return url.EndsWith("/") ? url : url + "/";
            }
        }

        public const string uProfile = "profile";
    }
}
