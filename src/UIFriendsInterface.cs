/*
 * Shows a window listing social-platform friends and refreshes each friend's profile status from
 * the server, one friend at a time. Opening subscribes to active-player changes and friend-list
 * loads. Each load reruns Init, which resets the Facebook button, refills the list and restarts
 * the profile-check coroutine. The Facebook button logs in when logged out, running Init again
 * after login, and otherwise sends an app request and reloads the friends.
 */
using System.Collections;
using Mimenia.SDK;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Networking;
using Mimenia.SDK.SocialPlatforms;
using Mimenia.SDK.Tools;
using UnityEngine;
using UnityEngine.UI;

public class UIFriendsInterface : WindowBase
{
    [SerializeField] private Button closeButton;
    [SerializeField] private Button facebookButton;
    [SerializeField] private ModeSwitcher facebookButtonMode;
    [SerializeField] private PooledScrollPanel friendsList;

    /// <summary>
    /// The handle of the running profile check; the routine sets it back to null when it finishes.
    /// </summary>
    private Coroutine checkProfiles;
    private SocialManager.SocialData currentChecked;

    private void Init()
    {
        // First mode is used when logged out and Second when logged in.
        facebookButtonMode.Mode = !SocialManager.facebookLoggedIn ? ModeSwitcher.SwitchMode.First : ModeSwitcher.SwitchMode.Second;

        facebookButton.onClick.RemoveAllListeners();
        facebookButton.onClick.AddListener(() =>
        {
            if (SocialManager.facebookLoggedIn)
            {
                SocialManager.AppRequest();
                SocialManager.GetFriends();
            }
            else SocialManager.FacebookLogin(Init);
        });

        var friends = SocialManager.friends;
        friendsList.Set(friends, true);

        this.StartCoroutine(CheckProfilesRoutine(), ref checkProfiles);
    }

    private IEnumerator CheckProfilesRoutine()
    {
        foreach (var friend in SocialManager.friends)
        {
            var friend1 = friend;
            // The friend is copied for the lambda; only a view that Find actually returns gets
            // refreshed.
            var found = (FriendsIcon) friendsList.Find(_i => _i == friend1, false);
            if (found != null)
            {
                found.RefreshStatus();
            }

            // Requests run one after another: each friend's profile request is awaited before the
            // next one starts.
            var form = ServerDataTransfer.makeRequest(ServerModeName.PROFILE, new MessageArgs {{StoreParamName.USER_ID, friend.id}});
            var www = new WWW(ServerConfig.uServer + ServerConfig.uProfile, form);
            yield return www;

            // Only a response with no error and a non-empty body stamps lastLoadTime with the
            // current clock time; a failed request still refreshes the view below.
            if (string.IsNullOrEmpty(www.error) && !string.IsNullOrEmpty(www.text))
            {
                friend.lastLoadTime = Clocks.time;
            }
            // The list may have moved during the request, so the friend's view is looked up again.
            found = (FriendsIcon) friendsList.Find(_i => _i == friend1, false);
            if (found != null)
            {
                found.RefreshStatus();
            }
            // The finished request is disposed before moving on to the next friend.
            www.Dispose();
        }
        checkProfiles = null;
    }

    public static void Show()
    {
        GUIManager.Instance.GetWindow<UIFriendsInterface>().Open();
    }

    public override void OnOpen()
    {
        Player.OnActiveChanged += PlayerOnOnActiveChanged;
        closeButton.onClick.AddListener(Close);
        Init();
        SocialManager.OnFriendsLoaded += OnLoaded;
    }

    void OnLoaded(System.Collections.Generic.List<SocialManager.SocialData> _socialDatas)
    {
        Init();
    }

    private void PlayerOnOnActiveChanged(Player player)
    {
        Close();
    }

    public override void OnClose()
    {
        Player.OnActiveChanged -= PlayerOnOnActiveChanged;
        closeButton.onClick.RemoveAllListeners();
        SocialManager.OnFriendsLoaded -= OnLoaded;
    }
}
