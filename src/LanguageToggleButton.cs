/*
 * A per-language toggle in the settings panel. On Awake it labels itself with its capitalized
 * language name and forwards clicks to OnPress. SetActive swaps between the selected look (ok
 * mark, active text) and the unselected look (frame, passive text).
 */
using System;
using Mimenia.SDK;
using UnityEngine;
using UnityEngine.UI;

public class LanguageToggleButton : MonoBehaviour
{
    [SerializeField] private Image okImage;
    [SerializeField] private Image frameImage;
    [SerializeField] Text activeText;
    [SerializeField] Text passiveText;
    
    public LanguageCode myLanguage;

    public Action<LanguageCode> OnPress;

    void Awake()
    {
        activeText.text = ToStandartRegister( myLanguage.ToString());
        passiveText.text = ToStandartRegister(myLanguage.ToString());
        GetComponent<Button>().onClick.AddListener(() =>
        {
            // OnPress may have no subscribers, and a click then does nothing.
            if (OnPress != null)
                OnPress(myLanguage);
        });
    }

    public void SetActive(bool active)
    {
        if (active)
        {
            okImage.enabled = true;
            frameImage.enabled = false;
            passiveText.enabled = false;
            activeText.enabled = true;
        }
        else
        {
            okImage.enabled = false;
            frameImage.enabled = true;
            activeText.enabled = false;
            passiveText.enabled = true;
        }
    }

    string ToStandartRegister(string source)
    {
        // Strings shorter than two characters return unchanged; otherwise "ENGLISH" becomes
        // "English".
        if (source.Length < 2)
            return source;
        return source.Substring(0, 1).ToUpper() + source.Substring(1, source.Length - 1).ToLower();
    }
}
