using System;
using System.Collections;
using System.Collections.Generic;
using Services;
using UnityEngine;

namespace Mimenia.SDK.SocialPlatforms
{
    /// <summary>
    /// Facebook sign-in, the friends list, level-up posts, app requests and the group page, over the
    /// sign-in service.
    /// </summary>
    public class SocialManager : MonoBehaviour
    {
        [Serializable]
        public class SocialData
        {
            public string id;
            public string name;
            public int level;
            /// <summary>
            /// Clocks.time of the last successful profile check.
            /// </summary>
            public long lastLoadTime;
        }

        public static SocialManager instance;

        /// <summary>
        /// Friends of the signed-in user, reloaded in place; empty while signed out.
        /// </summary>
        public static readonly List<SocialData> friends = new List<SocialData>();

        public static event Action<List<SocialData>> OnFriendsLoaded;

        public static bool facebookLoggedIn => SignIn.LoggedIn;

        private void Awake()
        {
            instance = this;
            GetFriends();
        }

        /// <summary>
        /// On success the friends are loaded, then _onLogin is called.
        /// </summary>
        public static void FacebookLogin(Action _onLogin)
        {
            SignIn.Login(_success =>
            {
                if (!_success)
                {
                    return;
                }
                GetFriends();
                _onLogin.Execute();
            });
        }

        public static void FacebookLogout()
        {
            SignIn.Logout();
            GetFriends();
        }

        public static void FacebookPostLevelUp(int _level)
        {
            if (facebookLoggedIn)
            {
                SignIn.PostLevelUp(_level);
            }
        }

        public static void AppRequest()
        {
            if (facebookLoggedIn)
            {
                SignIn.AppRequest();
            }
        }

        /// <summary>
        /// Reloads the friends from the service (none while signed out) and raises OnFriendsLoaded.
        /// A friend already known keeps its record, and with it its lastLoadTime.
        /// </summary>
        public static void GetFriends()
        {
            var loaded = new List<SocialData>();
            if (facebookLoggedIn)
            {
                foreach (var friend in SignIn.Friends)
                {
                    var data = friends.Find(_f => _f.id == friend.Id) ?? new SocialData { id = friend.Id };
                    data.name = friend.Name;
                    data.level = friend.Level;
                    loaded.Add(data);
                }
            }
            friends.Clear();
            friends.AddRange(loaded);
            OnFriendsLoaded.Execute(friends);
        }

        /// <summary>
        /// False when the group page could not be opened.
        /// </summary>
        public static bool TryOpenGroupFBApp()
        {
            return SignIn.OpenGroupPage();
        }

        /// <summary>
        /// The photo arrives a frame later, as a download would.
        /// </summary>
        public void LoadIcon(SocialData _friend, Action<Texture> _onLoaded)
        {
            StartCoroutine(LoadIconRoutine(_friend.id, _onLoaded));
        }

        private static IEnumerator LoadIconRoutine(string _id, Action<Texture> _onLoaded)
        {
            yield return null;
            Texture photo = SignIn.LoadPhoto(_id);
            _onLoaded.Execute(photo);
        }
    }
}
