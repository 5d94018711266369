/*
 * Shows one floating message, usually a localized "level needed" notice, then fades and scales it
 * away before hiding it. The static Show overloads go through the `instance` set in Awake, so a
 * SoaringText must have awoken before Show is called. Init resets the text and both tweens, then
 * starts the animation after `delay` seconds, or 0.1 s after the next GameCamera.PreClick,
 * whichever comes first. AnimStart runs both tweens over `duration` and hands Hide to the scale
 * tween's finish. Hide raises hideMessage, and opening any GUI window also calls Hide.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SoaringText : MonoBehaviour
{
    public delegate void HideMessage();
    public event HideMessage hideMessage;

    [SerializeField] private Text text;
    [SerializeField] private TweenColor colorTweener;
    [SerializeField] private TweenScale scaleTweener;

    public float delay;

    private float duration = 1f;

    private int prevLvl;

    public static SoaringText instance;

    /// <summary>
    /// The localized text for this key is a format string that receives the level as its first
    /// argument.
    /// </summary>
    private const string needLevelKey = "Level_needed";

    public static void Show(int _level, float _duration = 1f)
    {
        instance.Init(_level, _duration);
    }

    public static void Show(string _text, float _duration = 1f)
    {
        instance.Init(_text, _duration);
    }

    public void Init(int _level, float _duration = 1f)
    {
        Init(string.Format(Language.Get(needLevelKey), _level), _duration);
    }

    public void Init(string _text, float _duration = 1f)
    {
        // Removing before adding keeps a single subscription when Init runs again while a message
        // is still showing.
        GameCamera.PreClick -= AnimStartDelay;
        GameCamera.PreClick += AnimStartDelay;

        text.gameObject.SetActive(true);
        text.gameObject.transform.localScale = Vector3.one;
        text.color = Color.white;
        text.text = _text;
        duration = _duration;
        scaleTweener.ResetToBeginning();
        colorTweener.ResetToBeginning();
        scaleTweener.enabled = false;
        colorTweener.enabled = false;
        // Cancels the WaitStart of an earlier message so it cannot start this message's animation
        // early.
        StopAllCoroutines();
        StartCoroutine(WaitStart());
    }

    public void UpdateText(string pText, float duration = 1f)
    {
        text.text = pText;
    }

    public bool IsActive()
    {
        return text.gameObject.activeSelf;
    }

    public void Hide()
    {
        // Listeners are told before the text is deactivated.
        if (hideMessage!= null)
        {
            hideMessage();
        }
        text.gameObject.SetActive(false);
        scaleTweener.enabled = false;
        colorTweener.enabled = false;
        StopAllCoroutines();
    }

    private void OnEnable()
    {
        Mimenia.SDK.GUI.GUIManager.OnWindowOpened += GuiManagerOnOnWindowOpened;
    }

    private void OnDisable()
    {
        GameCamera.PreClick -= AnimStartDelay;
        Mimenia.SDK.GUI.GUIManager.OnWindowOpened -= GuiManagerOnOnWindowOpened;
    }

    private void GuiManagerOnOnWindowOpened(Mimenia.SDK.GUI.WindowBase windowBase)
    {
        Hide();
    }

    private void Awake()
    {
        instance = this;
    }

    private void AnimStart()
    {
        StopAllCoroutines();
        // The finish list is replaced, not appended to, so a restarted animation still calls Hide
        // only once.
        scaleTweener.onFinished = new List<EventDelegate>()
        {
            new EventDelegate(Hide)
        };
        colorTweener.duration = duration;
        scaleTweener.duration = duration;
        scaleTweener.ResetToBeginning();
        colorTweener.ResetToBeginning();
        colorTweener.PlayForward();
        scaleTweener.PlayForward();
        // Once the fade runs, a later camera click no longer restarts it.
        GameCamera.PreClick -= AnimStartDelay;
    }

    private void AnimStartDelay()
    {
        // Stops the pending WaitStart so the click path alone starts the animation.
        StopAllCoroutines();
        this.CallTimeout(AnimStart, 0.1f);
    }

    private IEnumerator WaitStart()
    {
        yield return new WaitForSeconds(delay);
        AnimStart();
    }
}
