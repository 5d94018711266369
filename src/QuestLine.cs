/*
 * Fills one reusable row of the quest window from an objective: its icon, its text, its progress,
 * and either a done mark or an info button. The info button closes all windows and shows the
 * objective. Because rows are reused, Init resets listeners and sets every element on each call.
 * It also turns the divider back on so the caller can hide it on the last row.
 */
using Mimenia.SDK;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using UnityEngine;
using UnityEngine.UI;

public class QuestLine : GUIItem
{
    [SerializeField] private Image itemImage;
    [SerializeField] private Text itemProgress;
    [SerializeField] private Text itemDescription;
    [SerializeField] private Button infoButton;
    [SerializeField] private Image okImage;
    [SerializeField] private GameObject divider;
    [SerializeField] private GameObject readyIndicator;

    internal void Init(QuestActions.Objective obj)
    {
        itemImage.sprite = obj.Icon;
        itemDescription.text = obj.Text;
        SetActiveDivider(true);
        // Without this, a reused row would keep the click handlers of the objectives it showed
        // before.
        infoButton.onClick.RemoveAllListeners();

        // Progress text appears only for multi-step objectives; for example, 2 / 5 is shown but 0
        // / 1 is hidden.
        itemProgress.enabled = obj.MaxProgress > 1;
        itemProgress.text = obj.Progress + " / " + obj.MaxProgress;
        ExtendedChangeColor(obj.Progress >= obj.MaxProgress ? GoodColor : StandartColor, itemProgress);

        if (obj.IsComplete)
        {
            okImage.enabled = true;
            infoButton.gameObject.SetActive(false);
            readyIndicator.gameObject.SetActive(false);
        }
        else
        {
            // The ready indicator follows the owning stage's ready state, not this objective
            // alone.
            readyIndicator.gameObject.SetActive( obj.Owner.IsProgressReady );
            okImage.enabled = false;

            infoButton.gameObject.SetActive(true);
            infoButton.onClick.AddListener(() =>
            {
                GUIManager.Instance.CloseAllWindows(false);
                obj.Show();
            });
        }
    }

    public void SetActiveDivider(bool active)
    {
        divider.gameObject.SetActive(active);
    }
}
