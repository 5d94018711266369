/*
 * A button that sets GameCamera's target frame rate to its TargetFPS value. All enabled buttons
 * share one static list, so a press refreshes every check mark and leaves it shown only on buttons
 * whose value matches.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class FPSSetButton : MonoBehaviour
{
    public Button Button;
    
    public Image ActiveMark;

    public int TargetFPS = -1;

    /// <summary>
    /// Filled in OnEnable and emptied in OnDisable, so it holds only enabled buttons.
    /// </summary>
    private static List<FPSSetButton> activeButtons = new List<FPSSetButton>(4);

    private void OnEnable()
    {
        Button.onClick.AddListener(ApplyFPS);
        activeButtons.Add(this);
        RefreshTick();
    }

    private void OnDisable()
    {
        Button.onClick.RemoveAllListeners();
        activeButtons.Remove(this);
    }

    private void RefreshTick()
    {
        ActiveMark.gameObject.SetActive(GameCamera.Instance.TargetFPS == TargetFPS);
    }

    void ApplyFPS()
    {
        GameCamera.Instance.TargetFPS = TargetFPS;
        foreach (var activeButton in activeButtons)
        {
            activeButton.RefreshTick();
        }
    }

    void Reset()
    {
        Button = GetComponent<Button>();
    }
}
