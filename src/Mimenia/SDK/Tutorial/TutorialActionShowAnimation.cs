/*
 * A tutorial step that shows the training animation window. Begin registers the window's OK button
 * with GameCamera.Allow, plays the chosen animation, and completes the step when the window
 * closes. End detaches that handler and lifts the allowance.
 */
using UnityEngine;
using Mimenia.SDK.GUI;

namespace Mimenia.SDK.Tutorial
{
    [TutorialAction(Name, Description)]
    public class TutorialActionShowAnimation : TutorialAction
    {
        public const string Name = "Windows/ShowAnimation";
        public const string Description = "Открывает окно с анимацией.";

        [Tooltip("Тип анимации")] public TraningAnimationEnum typeAnim = TraningAnimationEnum.sowFields;
        
        /// <summary>
        /// Passed to PlayAnim; when true, the OK button is enabled at once, so the window can close
        /// immediately.
        /// </summary>
        [Tooltip("Если ложь - анимацию нельзя пропустить пока она не просмотрена хотя бы 1 раз")]
        public bool CanSkip;



        protected override void Begin ()
        {
            var window = GUIManager.Instance.GetWindow<UITraningAnimation>();
            GameCamera.Allow(this,GameCamera.Restrictions.None,null,window.OkButton.gameObject);
            window.PlayAnim(typeAnim,CanSkip);
            window.OnThisClosed += Complete;
        }

        protected override void End ()
        {
            var window = GUIManager.Instance.GetWindow<UITraningAnimation>();
            window.OnThisClosed -= Complete;
            GameCamera.Disallow(this);
        }
    }
}
