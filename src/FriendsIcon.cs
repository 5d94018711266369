using Mimenia.SDK;
using Mimenia.SDK.SocialPlatforms;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A friend in the friends list: name, level and photo; the visit button works once the friend's
/// profile was found on the server.
/// </summary>
public class FriendsIcon : PooledScrollPanelItem
{
    [SerializeField] private Text nameText;
    [SerializeField] private Text levelText;
    [SerializeField] private RawImage photo;
    [SerializeField] private GameObject noPhoto;
    [SerializeField] private GameObject loadedMark;
    [SerializeField] private Button visitButton;

    private SocialManager.SocialData Friend
    {
        get { return Data as SocialManager.SocialData; }
    }

    public override void OnShow()
    {
        var friend = Friend;
        if (friend == null)
            return;

        nameText.text = friend.name;
        levelText.text = friend.level.ToString();

        // The placeholder stays until the photo arrives, unless the icon shows someone else by then.
        SetPhoto(null);
        if (SocialManager.instance != null)
        {
            SocialManager.instance.LoadIcon(friend, _photo =>
            {
                if (Friend == friend && _photo != null)
                    SetPhoto(_photo);
            });
        }

        if (visitButton != null)
        {
            visitButton.onClick.RemoveAllListeners();
            visitButton.onClick.AddListener(() => Player.LoadFriend(friend.id));
        }
        RefreshStatus();
    }

    /// <summary>
    /// Shows whether the friend's profile has been loaded (lastLoadTime set).
    /// </summary>
    public void RefreshStatus()
    {
        var friend = Friend;
        bool isLoaded = friend != null && friend.lastLoadTime > 0;
        if (loadedMark != null)
            loadedMark.SetActive(isLoaded);
        if (visitButton != null)
            visitButton.interactable = isLoaded;
    }

    private void SetPhoto(Texture _photo)
    {
        if (photo != null)
        {
            photo.texture = _photo;
            photo.gameObject.SetActive(_photo != null);
        }
        if (noPhoto != null)
            noPhoto.SetActive(_photo == null);
    }
}
