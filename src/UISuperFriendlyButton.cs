/*
 * Sets up one quest button: label text, reward count, done flag and whether it can be clicked.
 * With a click action, the button is live. Without one, a completed step shows the label instead
 * of the button, while an incomplete step keeps the button but greys it out and makes it ignore
 * taps.
 */
using System;
using Mimenia.SDK.Tools;
using UnityEngine;
using UnityEngine.UI;

public class UISuperFriendlyButton : MonoBehaviour
{
    [SerializeField] private Text buttonText;
    [SerializeField] private Text underButtonText;
    [SerializeField] private Text rewardText;

    [SerializeField] private Image doneFlag;

    [SerializeField] private Button button;
    [SerializeField] private ModeSwitcher mode;
    
    private Image[] buttonImages;

    public void Init(Action onClick, string text, int rewardCount, bool complete)
    {
        // The child images are looked up once and reused for later calls.
        if (buttonImages == null || buttonImages.Length == 0)
        {
            buttonImages = button.GetComponentsInChildren<Image>(true);
        }
        
        buttonText.text = text;
        underButtonText.text = text;

        rewardText.text = rewardCount.ToString();

        button.onClick.RemoveAllListeners();

        doneFlag.gameObject.SetActive(complete);
        // Mode 1 shows the reward display, and only for a positive count.
        mode.Mode = rewardCount > 0 ? (byte)1 : (byte)0;
        
        if (onClick != null)
        {
            button.onClick.AddListener(() => onClick());
            
            underButtonText.gameObject.SetActive(false);
            button.gameObject.SetActive(true);
        }
        else
        {
            underButtonText.gameObject.SetActive(complete);
            button.gameObject.SetActive(!complete);
        }

        // Materials change only for incomplete steps, so a completed button keeps its previous
        // look.
        if (!complete)
        {
            var isAccessed = onClick != null;
            foreach (var image in buttonImages)
            {
                image.material = Materials.Get(isAccessed ? MaterialType.UINormal : MaterialType.Grayscale);
                image.raycastTarget = isAccessed;
            }
        }
    }
}
