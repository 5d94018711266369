/*
 * Toggles a check mark on each pointer click; the checked state is stored only as whether the
 * check image is enabled.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class CheckBoxButton : MonoBehaviour, IPointerClickHandler
{
    [SerializeField] private Image checkImage;


    public bool Active
    {
        get { return checkImage.enabled; }
        set { checkImage.enabled = value; }
    }

    public void OnPointerClick(PointerEventData data)
    {
        Active = !Active;
    }
}
