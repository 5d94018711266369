/*
 * A window with a close button that shows a given text; Show opens it first and then fills in the
 * text.
 */
using Mimenia.SDK.GUI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class UISystemInfo : WindowBase
{
    [SerializeField] Button closeButton;
    [SerializeField] Text infoText;

    protected override void Awake()
    {
        base.Awake();
        closeButton.onClick.AddListener(delegate { Close(); });
    }

    public void Show(string pInfo){
        Open();
        infoText.text = pInfo;

    }

}
