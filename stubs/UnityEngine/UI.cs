// Stand-in for Unity's uGUI components Graphic, Image, Text, RawImage, Button and ScrollRect.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI;

/// <summary>Draws nothing; keeps colour and material, and is the target of pointer raycasts.</summary>
[RequireComponent(typeof(RectTransform))]
public abstract class Graphic : UIBehaviour
{
    static Material s_DefaultMaterial;

    [SerializeField] protected Material m_Material;
    [SerializeField] Color m_Color = Color.white;
    [SerializeField] bool m_RaycastTarget = true;

    public static Material defaultGraphicMaterial => s_DefaultMaterial ?? (s_DefaultMaterial = new Material("Default UI Material"));

    public Color color { get => m_Color; set => m_Color = value; }

    /// <summary>The material set, or the shared default one when none is.</summary>
    public Material material { get => m_Material != null ? m_Material : defaultGraphicMaterial; set => m_Material = value; }

    public bool raycastTarget { get => m_RaycastTarget; set => m_RaycastTarget = value; }
}

public class Image : Graphic
{
    [SerializeField] Sprite m_Sprite;

    public Sprite sprite { get => m_Sprite; set => m_Sprite = value; }
}

public class RawImage : Graphic
{
    [SerializeField] Texture m_Texture;

    public Texture texture { get => m_Texture; set => m_Texture = value; }
}

public class Text : Graphic
{
    [SerializeField] string m_Text = "";
    [SerializeField] int m_FontSize = 14;

    public string text { get => m_Text; set => m_Text = value ?? ""; }

    public int fontSize { get => m_FontSize; set => m_FontSize = value; }
}

/// <summary>A click (pointer click event) invokes onClick while active and interactable.</summary>
[RequireComponent(typeof(RectTransform))]
public class Button : UIBehaviour, IPointerClickHandler
{
    [Serializable]
    public class ButtonClickedEvent : UnityEvent
    {
    }

    [SerializeField] ButtonClickedEvent m_OnClick = new ButtonClickedEvent();
    [SerializeField] bool m_Interactable = true;

    public ButtonClickedEvent onClick => m_OnClick;

    public bool interactable { get => m_Interactable; set => m_Interactable = value; }

    public virtual void OnPointerClick(PointerEventData eventData)
    {
        if (isActiveAndEnabled && m_Interactable)
        {
            m_OnClick.Invoke();
        }
    }
}

/// <summary>
/// Keeps content, viewport and velocity. Scrolls nothing by itself; onValueChanged is never raised.
/// </summary>
[RequireComponent(typeof(RectTransform))]
public class ScrollRect : UIBehaviour
{
    [Serializable]
    public class ScrollRectEvent : UnityEvent<Vector2>
    {
    }

    [SerializeField] RectTransform m_Content;
    [SerializeField] RectTransform m_Viewport;
    [SerializeField] ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();

    public RectTransform content { get => m_Content; set => m_Content = value; }

    public RectTransform viewport => m_Viewport;

    public Vector2 velocity { get; set; }

    public ScrollRectEvent onValueChanged => m_OnValueChanged;
}
