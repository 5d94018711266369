/*
 * The settings window wires the sound, music, language, social login, forum, help, policy and
 * system-info buttons. Each time it opens, it syncs their visual states with SoundManager,
 * Language and SocialManager. Forum, help and policy listeners are added in OnOpen and removed in
 * OnClose, so reopening does not stack them; the rest are added once in Awake. MakeReport builds a
 * support mailto link and relies on the static instance that Awake sets.
 */
using Mimenia.SDK;
using Mimenia.SDK.Config;
using Mimenia.SDK.GUI;
using Mimenia.SDK.SocialPlatforms;
using Mimenia.SDK.Tools;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class UISettingsInterface : WindowBase
{
    [SerializeField] Button closeButton;
    [SerializeField] SpriteToggle soundButton;
    [SerializeField] SpriteToggle musicButton;
    [SerializeField] Button facebookButton;
    [SerializeField] Button forumButton;
    [SerializeField] Button helpButton;
    [SerializeField] Button policyButton;
    [SerializeField] GameObject languagePanel;

 

    LanguageToggleButton[] buttons;

    [SerializeField] private Button infoButton;

    static UISettingsInterface instance;

    [SerializeField] private string helpEMail;

    protected override void Awake()
    {
        base.Awake();
        instance = this;
        closeButton.onClick.AddListener(delegate { Close(); });
        infoButton.onClick.AddListener(delegate { GUIManager.Instance.GetWindow<UISystemInfo>().Show(CurrentBundle.fullInfo); });
        
        
        facebookButton.onClick.AddListener(delegate {
            // Logging out refreshes the button at once. Logging in passes InitFbButton as the
            // callback, so the mode updates when login finishes. The window closes either way.
            if (SocialManager.facebookLoggedIn) {
                SocialManager.FacebookLogout();
                InitFbButton();
            }
            else {
                SocialManager.FacebookLogin(InitFbButton);
            }
            Close();
            
        
        });

        if (buttons == null)
        {
            // Includes inactive children, and runs only once because buttons stays set afterwards.
            buttons = languagePanel.GetComponentsInChildren<LanguageToggleButton>(true);
            foreach (var button in buttons)
            {
                button.OnPress += SwitchLanguage;
            }

        }

        soundButton.GetComponent<Button>().onClick.AddListener(() =>
            {
            // Flips the setting, then mirrors the resulting value into the toggle.
            SoundManager.ToggleSound(!SoundManager.sfx);
            soundButton.Active = SoundManager.sfx;
        });

        musicButton.GetComponent<Button>().onClick.AddListener(() =>
            {
            SoundManager.ToggleMusic(!SoundManager.music);
            musicButton.Active = SoundManager.music;
        });
    }


    void Forums()
    {
            NativeTools.OpenURL(BundleManager.forumLink);
    }

    void Help()
    {
        MakeReport();
    }

    public static void MakeReport(string _additionalInfo = null)
    {
        // The subject is the escaped text "help to" plus the current player's UserId; this needs
        // Player.Current and needs the window's Awake to have run.
        var helo = StringUtils.EscapeURL("help to " + Player.Current.UserId);
            var data1 = PlayerPrefs.GetString("data_0");
        string body;
        // The body holds two localized prompt lines, the bundle info, the optional extra info and
        // the PlayerPrefs "data_0" string, separated by blank lines.
        if (_additionalInfo == null)
        {
            body = string.Format("{0}\r\n\r\n\r\n{1}\r\n\r\n{2}\r\n\r\n{3}\r\n", Language.Get("report_write"), Language.Get("report_not_erase"), CurrentBundle.fullInfo, data1);
        }
        else
        {
            body = string.Format("{0}\r\n\r\n\r\n{1}\r\n\r\n{2}\r\n\r\n{3}\r\n\r\n{4}\r\n", Language.Get("report_write"), Language.Get("report_not_erase"), CurrentBundle.fullInfo, _additionalInfo, data1);

        }
        
        var link = "mailto:"+ instance.helpEMail  +"?subject=" + helo + "&body=" + body.EscapeURL();
        NativeTools.OpenURL(link);
    }
    void OpenPolicy()
    {
        NativeTools.OpenURL("http://studio.example/privacy.html");
    }

    void SwitchLanguage(LanguageCode code)
    {
        Language.SwitchLanguage(code);
        // Marks only the button whose language equals the chosen code.
        foreach (var button in buttons)
        {
            button.SetActive(code == button.myLanguage);
        }
    }

    void Init()
    {
        soundButton.Active = SoundManager.sfx;
        musicButton.Active = SoundManager.music;
        // Re-applies the current language so the button marks match it.
        SwitchLanguage(Language.CurrentLanguage);
        InitFbButton();
    }

    public static void Show()
    {
        GUIManager.Instance.GetWindow<UISettingsInterface>().Open();
    }

    public override void OnOpen()
    {
        InitFbButton();
        forumButton.onClick.AddListener(Forums);
        helpButton.onClick.AddListener(Help);
        policyButton.onClick.AddListener(OpenPolicy);
        Init();
    }

    private void InitFbButton() {
        var _switcher = facebookButton.GetComponent<ModeSwitcher>();
        if (_switcher != null)
        {
            // Mode 1 while logged in and 0 otherwise; buttons without a ModeSwitcher are left
            // alone.
            _switcher.Mode = SocialManager.facebookLoggedIn ? 1 : 0;
        }
    }

    public override void OnClose()
    {
        forumButton.onClick.RemoveAllListeners();
        helpButton.onClick.RemoveAllListeners();
        policyButton.onClick.RemoveAllListeners();
    }
}
