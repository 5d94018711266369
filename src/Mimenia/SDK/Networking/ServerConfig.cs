using System;

namespace Mimenia.SDK.Networking
{
    public static class ServerConfig
    {
        /// <summary>
        /// The game server's address (ending with "/") from the environment variable GAME_SERVER_URL.
        /// </summary>
        public static string uServer => Environment.GetEnvironmentVariable("GAME_SERVER_URL") ?? "http://localhost:8765/";

        public const string uProfile = "profile";
    }
}
