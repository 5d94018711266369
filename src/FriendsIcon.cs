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
        nameText.text = friend.name;
        levelText.text = friend.level.ToString();

        // The placeholder stays until the photo arrives, unless the icon shows someone else by then.
        SetPhoto(null);
        SocialManager.instance.LoadIcon(friend, _photo =>
        {
            if (Friend == friend)
                SetPhoto(_photo);
        });

        visitButton.onClick.RemoveAllListeners();
        visitButton.onClick.AddListener(() => Player.LoadFriend(friend.id));
        RefreshStatus();
    }

    /// <summary>
    /// Shows whether the friend's profile has been loaded (lastLoadTime set).
    /// </summary>
    public void RefreshStatus()
    {
        bool isLoaded = Friend.lastLoadTime > 0;
        loadedMark.SetActive(isLoaded);
        visitButton.interactable = isLoaded;
    }

    private void SetPhoto(Texture _photo)
    {
        photo.texture = _photo;
        photo.gameObject.SetActive(_photo != null);
        noPhoto.SetActive(_photo == null);
    }
}
