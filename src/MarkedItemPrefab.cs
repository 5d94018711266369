/*
 * An item slot that shows a check mark when the owned amount covers the needed amount. The
 * needed/owned Init can delay both the optional animator and the mark's appearance, while the core
 * Init always hides the mark. Tweeners found in children at Awake are set to linear easing and
 * replayed from the start whenever the mark is shown.
 */
using UnityEngine;
using UnityEngine.Serialization;

public class MarkedItemPrefab : ItemPrefab
{
    [SerializeField]
    [Tooltip("Галочка достаточности ресурсов")]
    protected GameObject Mark;
    [SerializeField]
    [Tooltip("Опциональный аниматор")]
    protected Animator Anims;

    UITweener[] tweeners;

    protected override void Awake()
    {
        base.Awake();

        // Includes inactive children, so tweens under the hidden mark are found too.
        tweeners = GetComponentsInChildren<UITweener>(true);

        foreach (var t in tweeners)
            t.method = UITweener.Method.Linear;
    }

    public override void Init(DatabaseEntry _entry, Color _color, string _text, bool _isActive = true)
    {
        base.Init(_entry, _color, _text, _isActive);
        // Runs after the base, so the needed/owned path also hides the mark before ShowMark may
        // show it.
        Mark.SetActive(false);
    }

    public override void Init(DatabaseEntry _entryData, int _needed, int _owned, bool _isActive = true)
    {
        Init(_entryData, _needed, _owned, 0f, _isActive);
    }

    public void Init(DatabaseEntry _entryData, int _needed, int _owned, float _delay, bool _isActive = true)
    {
        base.Init(_entryData, _needed, _owned, _isActive);
        if (Anims != null)
        {
            Anims.speed = 0;
            // The animator stays frozen until the delay passes; a delay of 0 is the default from
            // the other overload.
            this.CallTimeout(PlayAnim, _delay);
        }

        if (_owned >= _needed)
            ShowMark(_delay);
    }

    protected void ShowMark(float _delay)
    {
        Mark.SetActive(true);

        if (tweeners != null)
            foreach (var t in tweeners)
            {
                // The press-scale tween is skipped so showing the mark does not replay it.
                if (t == iconScaleTweener)
                    continue;

                t.delay = _delay;
                t.ResetToBeginning();
                t.PlayForward();
            }
    }

    void PlayAnim()
    {
        Anims.speed = 1;
    }
}
