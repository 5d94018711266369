/*
 * Shows the friend whose profile is being viewed, with name, level and photo. After each player
 * load the window closes, and it reopens only when the loaded player is not the current one. Init
 * finds the social friend whose id matches the active player's user id and closes the window if
 * there is none. A friends-list load while the window is open runs Init again.
 */
using Mimenia.SDK;
using Mimenia.SDK.GUI;
using Mimenia.SDK.SocialPlatforms;
using UnityEngine;
using UnityEngine.UI;

public class UILikeInterface : WindowBase
{

    [SerializeField] protected Text name;
    [SerializeField] protected Text level;
    [SerializeField] protected RawImage image;
    [SerializeField] protected Image noImage;

    private SocialManager.SocialData currentFriend;

    protected override void Awake()
    {
        base.Awake();
        Player.OnAfterLoaded += Player_OnAfterLoaded;
    }

    private void Player_OnAfterLoaded(Player player, bool isFirstLoad)
    {
        // Close runs on every load, so loading the current player leaves the window closed.
        Close();
        if (!player.IsCurrent())
        {
            Open();
        }
    }

    private void OnDestroy()
    {
        Player.OnAfterLoaded -= Player_OnAfterLoaded;
    }

    public override void OnOpen()
    {
        base.OnOpen();
        // Subscribed before Init, whose Close then also unsubscribes.
        SocialManager.OnFriendsLoaded += OnLoaded;
        Init();
    }

    public override void OnClose()
    {
        base.OnClose();
        SocialManager.OnFriendsLoaded -= OnLoaded;
    }


    void OnLoaded(System.Collections.Generic.List<SocialManager.SocialData> _socialDatas)
    {
        Init();
    }

    private void Init()
    {
        currentFriend = null;
        foreach (var socialDataround in SocialManager.friends)
        {
            // There is no break, so if several friends share the id, the last match wins.
            if (socialDataround.id == Player.Active.UserId)
            {
                currentFriend = socialDataround;
            }
        }
        if ( currentFriend == null )
        {
            Close();
            return;
        }
       
        // The placeholder shows until the icon loader returns a photo, which then replaces it.
        noImage.gameObject.SetActive(true);
        image.gameObject.SetActive(false);
        SocialManager.instance.LoadIcon(currentFriend,
            photo => {
                image.texture = photo;
                noImage.gameObject.SetActive(false);
                image.gameObject.SetActive(true);
            });

        name.text = currentFriend.name;
        level.text = currentFriend.level.ToString();
    }
}
