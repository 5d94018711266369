/*
 * Shows the quit window with its banners. Show saves the current player when quitting is offered,
 * toggles the quit button and title, and refreshes banners. It then opens the window or, when no
 * banner data or file is loaded, quits at once in quit mode and otherwise does nothing. OnOpen
 * repeats the banner check and puts a clickable background behind the window.
 */
using Mimenia.SDK;
using Mimenia.SDK.BannerRouter;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Tools;
using UnityEngine;
using UnityEngine.UI;

public class QuitWindow : BannerRouterWindow
{
	[SerializeField]
	private Button closeButton;
	[SerializeField]
	private Button MoreAppsButton;
	
	public GameObject QuitTitle;
	public Button QuitButton;

	public static void Show(bool pShowQuitButton)
	{
		if (pShowQuitButton && Player.Active.IsCurrent())
		{
			Player.Current.Save(true);
		}
		QuitWindow window = GUIManager.Instance.GetWindow<QuitWindow>();
		window.QuitButton.gameObject.SetActive(pShowQuitButton);
		window.QuitTitle.gameObject.SetActive(pShowQuitButton);
		window.UpdateBanners(true);

		if (window.banners == null || window.myFile == null)
		{
			if (pShowQuitButton)
				NativeTools.QuitApplication();
		}
		else
		{
			window.Open();
		}
	}

	protected override void Awake()
	{
		base.Awake();
		closeButton.onClick.AddListener(Close);
		QuitButton.onClick.AddListener(QuitButtonClick);
		MoreAppsButton.onClick.AddListener(MoreAppsButtonClick);
	}
	
	public override void OnOpen()
	{
		UpdateBanners(true);
		base.OnOpen();
		WindowBackground.Show(this, WindowBackground.Mode.Clickable);
		// The More Apps button appears only when offers are already cached.
		MoreAppsButton.gameObject.SetActive(TapjoyMimenia.OffersCached);
		if (this.banners == null || this.myFile == null)
		{
			// The quit button's active state records the mode Show used, so the fallback quits in
			// quit mode and just closes otherwise.
			if (QuitButton.gameObject.activeSelf)
			{
				NativeTools.QuitApplication();
			}
			else
			{
				Close();
			}
		}
	}

	private void QuitButtonClick()
	{
		NativeTools.QuitApplication();
	}

	private void MoreAppsButtonClick()
	{
		TapjoyMimenia.ShowOffers();
		Close();
	}
}
