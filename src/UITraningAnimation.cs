/*
 * A tutorial window that plays one of several animators chosen by a state enum, keeping its OK
 * button disabled until the animation allows closing. OnOpen starts the matching animator and
 * enables the button either on its animation event or by a timer. OnClose hides all animators and
 * drops listeners and timers.
 */
using System;
using System.Collections;
using Mimenia.SDK;
using Mimenia.SDK.GUI;
using UnityEngine;
using UnityEngine.UI;

public class UITraningAnimation : WindowBase 
    
{
    public Button OkButton ;

    [SerializeField] private Animator okAnimator;

    private TraningAnimationEnum _currentState = TraningAnimationEnum.sowFields;

    [SerializeField] private TraningAnimation[] animatorList;

    [SerializeField] private Text titleText;

    /// <summary>
    /// Returns the first entry whose State equals _currentState.
    /// </summary>
    Animator currentAnimator { get {
        foreach (var _animator in animatorList)
            {
                if (_animator.State.Equals(_currentState))
                {
                    return _animator.Animation;
                }
            }
            return null;} }

    protected override bool TryClose()
    {
        // Closing is refused until ResetOkButton has enabled the OK button.
        return OkButton.enabled;
    }

    public override void OnClose()
    {
            foreach (var _anim in animatorList)
                _anim.Animation.gameObject.SetActive(false);
            OkButton.onClick.RemoveAllListeners();
            StopAllCoroutines();
        base.OnClose();
    }

    public override void OnOpen()
    {
        OkButton.onClick.AddListener(Close);
        OkButton.enabled = false;
        okAnimator.Play("off");
        Animator _anim = currentAnimator;
        _anim.gameObject.SetActive(true);
        _anim.CrossFade(_currentState.ToString(),0f);
        AnimationEventPasser _pas = _anim.GetComponent<AnimationEventPasser>();
         if (_pas != null)
         {
             _pas.OnAnimationEvent = ResetOkButton;
         }
         else
         {
             StartCoroutine(ResetOkButtonTimed(_anim));
         }
         titleText.text = Language.Get(_currentState.ToString());
        base.OnOpen();
    }

    IEnumerator ResetOkButtonTimed(Animator _anim)
    {
        yield return null;
        // Waits a frame so the state info reflects the cross-fade, then waits until 1.2 s before
        // the clip ends: a 5 s clip enables the button after 3.8 s.
        yield return new WaitForSeconds(_anim.GetCurrentAnimatorStateInfo(0).length - 1.2f);
        ResetOkButton();
    }

    void ResetOkButton()
    {
        // If a skip or an earlier call already enabled the button, the on animation does not
        // replay.
        if(OkButton.enabled)
            return;
        OkButton.enabled = true;
        okAnimator.Play("on",0);
    }

    public void PlayAnim(TraningAnimationEnum anim, bool _canSkip = false)
    {
        // Must be set before Open, because OnOpen reads the state.
        _currentState = anim;
        this.Open();
        if (_canSkip)
        {
            ResetOkButton();
        }
    }
}
