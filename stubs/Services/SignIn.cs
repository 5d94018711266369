// Stands in for the Facebook SDK behind SocialManager: sign-in, the friends list, level-up posts,
// app requests, the group page and profile photos. The host configures the answers.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Services
{
    public static class SignIn
    {
        public record Friend(string Id, string Name, int Level);

        public static bool GroupPageAvailable = true;

        public static bool LoggedIn;
        public static readonly List<Friend> Friends = new List<Friend>();
        public static readonly List<int> PostedLevels = new List<int>();
        public static int AppRequests;
        public static int GroupPageOpens;

        public static void Login(Action<bool> _onResult)
        {
            LoggedIn = true;
            _onResult?.Invoke(true);
        }

        public static void Logout()
        {
            LoggedIn = false;
        }

        public static void PostLevelUp(int _level)
        {
            PostedLevels.Add(_level);
        }

        public static void AppRequest()
        {
            AppRequests++;
        }

        public static bool OpenGroupPage()
        {
            if (GroupPageAvailable)
            {
                GroupPageOpens++;
            }
            return GroupPageAvailable;
        }

        /// <summary>
        /// A blank placeholder photo.
        /// </summary>
        public static Texture2D LoadPhoto(string _id)
        {
            return new Texture2D(1, 1);
        }
    }
}
