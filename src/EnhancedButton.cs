/*
 * Animates a UI object on pointer press and release. On press, each configured scale and color
 * tween plays forward, each color tween's material is swapped, and a sound may play; on release
 * the tweens play in reverse. Awake reads the settings entry chosen by buttonType from the
 * EnhancedButtonSettings instance, or the shared defaults when there is no instance or it returns
 * null, and configures every tween from the serialized start values. The start arrays are read
 * with the same index as their tween array, so each must be at least as long as its tween array.
 * OnDisable snaps every tween back to its start state.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

public class EnhancedButton : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
    /// <summary>
    /// Shared fallback used when no settings database exists or it returns null for buttonType.
    /// </summary>
    static readonly EnhancedButtonSettings.Settings defaults = new EnhancedButtonSettings.Settings();

    [SerializeField, IdMiniDatabase(typeof(EnhancedButtonSettings))]
    private int buttonType;
    EnhancedButtonSettings.Settings settings;

    [SerializeField]
    TweenScale[] scaleTweener = new TweenScale[0];
    [SerializeField]
    TweenColor[] colorTweener = new TweenColor[0];

    [SerializeField, HideInInspector]
    Vector3[] startScale = new Vector3[0];
    [SerializeField, HideInInspector]
    Color[] startColor = new Color[0];
    [SerializeField, HideInInspector]
    Material[] startMaterial = new Material[0];

    void Awake()
    {
        settings = (EnhancedButtonSettings.Instance != null ? EnhancedButtonSettings.Instance[buttonType] : null) ?? defaults;

        for (int i = scaleTweener.Length - 1; i >= 0; i--)
        {
            var twn = scaleTweener[i];
            twn.enabled = false;
            twn.method = UITweener.Method.EaseInOut;
            if (settings != null)
            {
                twn.duration = settings.Duration;
                twn.from = startScale[i];
                // PressedSize scales each component separately: a start scale of (2,1,1) with the
                // default (0.9,0.9,0.9) gives a pressed scale of (1.8,0.9,0.9).
                twn.to = Vector3.Scale(startScale[i], settings.PressedSize);
            }
        }

        for (int i = colorTweener.Length - 1; i >= 0; i--)
        {
            var mat = startMaterial[i];
            var clr = startColor[i];
            var twn = colorTweener[i];
            twn.enabled = false;
            if (settings != null)
            {
                twn.duration = settings.Duration;
                // Colors multiply per channel, so with the defaults the forward tween starts at
                // black and ends at 0.37 of each RGB channel of the start color, keeping its
                // alpha.
                twn.from = settings.PressedStartColor * clr;
                twn.to = settings.PressedColor * clr;
            }
            // When a reverse play finishes (negative amountPerDelta), the handler restores the
            // material and color captured here, which undoes the swap made on press; mat, clr and
            // twn are declared inside the loop, so each closure keeps the values of its own index.
            twn.onFinished.Add(new EventDelegate(() => {
                if (twn.amountPerDelta < 0)
                {
                    twn.Material = mat;
                    twn.value = clr;
                }
            }));
        }
    }

    void OnDisable()
    {
        // Values are set directly instead of playing in reverse, so a button disabled while held
        // comes back unpressed when re-enabled.
        for (int i = scaleTweener.Length - 1; i >= 0; i--)
        {
            var twn = scaleTweener[i];
            twn.value = startScale[i];
            twn.enabled = false;
        }
        for (int i = colorTweener.Length - 1; i >= 0; i--)
        {
            var twn = colorTweener[i];
            twn.value = startColor[i];
            twn.Material = startMaterial[i];
            twn.enabled = false;
        }
    }

    public virtual void OnPointerDown(PointerEventData _eventData)
    {
        OnPress(true, _eventData);
    }

    public virtual void OnPointerUp(PointerEventData _eventData)
    {
        OnPress(false, _eventData);
    }

    void OnPress(bool _isPressed, PointerEventData _eventData)
    {
        for (int i = scaleTweener.Length - 1; i >= 0; i--)
        {
            if (_isPressed)
            {
                scaleTweener[i].PlayForward();
            }
            else
            {
                scaleTweener[i].PlayReverse();
            }
        }

        for (int i = colorTweener.Length - 1; i >= 0; i--)
        {
            var twn = colorTweener[i];
            if (_isPressed)
            {
                twn.PlayForward();
                if (settings != null)
                    twn.Material = Materials.Swap(twn.Material, settings.Mode);
            }
            else
            {
                twn.PlayReverse();
            }
        }

        // An empty PressSound skips the sound; the default is "tap".
        if (_isPressed && settings != null && !string.IsNullOrEmpty(settings.PressSound))
            AudioController.Play(settings.PressSound);
    }
}

public class EnhancedButtonSettings : MiniDatabase<EnhancedButtonSettings.Settings>
{
    [Serializable]
    public class Settings : MiniDatabaseSettings
    {
        public float Duration = 0.1f;
        public Vector3 PressedSize = new Vector3(0.9f, 0.9f, 0.9f);
        public Color PressedStartColor = Color.black;
        public Color PressedColor = new Color(0.37f, 0.37f, 0.37f);
        public SpriteMode Mode = SpriteMode.Additive;
        public string PressSound = "tap";
    }
}
