/*
 * Applies per-object changes to UI when the screen orientation changes. There is one list for
 * landscape and one for portrait, and each entry names an object and an action: show, hide, move,
 * scale, move the pivot or rotate. While enabled, the component listens to the global
 * dimension-change event, and on enable it applies the list that matches the GUI manager's current
 * landscape flag.
 */
using System.Collections;
using UnityEngine;
using Mimenia.SDK.GUI;
using UnityEngine.UI;


namespace Mimenia.SDK.Tools
{
    /// <summary>
    /// Only the field that matches actionType is read. Move and MovePivot need the object to have a
    /// RectTransform.
    /// </summary>
    [System.Serializable]
    public class OrientationSettings
    {
        public GameObject Object;
        public OrientationModifierType actionType;
        public Vector2 moveTo;
        public Vector3 Scale;
        public Vector2 Pivot;
        public float zRotationAngle;
    }
    
    public class OrientationModifier :MonoBehaviour
    {
        
        public OrientationSettings[] landscapeSettings;
        public OrientationSettings[] portraitSettings;

        private void OnEnable()
        {
            GUIManager.OnDimentionChangeGlobal += OnRectTransformDimensionsChange;
            OnRectTransformDimensionsChange();
        }

        private void OnDisable()
        {
            GUIManager.OnDimentionChangeGlobal -= OnRectTransformDimensionsChange;
        }

        private void OnRectTransformDimensionsChange()
        {
            // Skips calls that arrive while the component is disabled, such as one from
            // TestDimention a frame after the component was switched off.
            if(enabled) 
                SwithOrientation(GUIManager.isLandscape);
        }

        public void SwithOrientation(bool _isLandscape)
        {
            // Entries run in array order, so when two entries touch the same object and property,
            // the later one sets the final value.
            OrientationSettings[] settings = _isLandscape ? landscapeSettings : portraitSettings;
            foreach (OrientationSettings set in settings)
            {                
                switch (set.actionType)
                {
                    case OrientationModifierType.On:                        
                        if (!set.Object.gameObject.activeSelf)
                            set.Object.gameObject.SetActive(true);
                        break;
                    case OrientationModifierType.Off:                        
                        if (set.Object.gameObject.activeSelf)
                            set.Object.gameObject.SetActive(false);                        
                        break;
                    case OrientationModifierType.Move:                        
                        set.Object.GetComponent<RectTransform>().anchoredPosition = set.moveTo;
                        break;
                    case OrientationModifierType.Resize:
                        set.Object.transform.localScale = set.Scale;
                        break;
                    case OrientationModifierType.MovePivot:
                        set.Object.GetComponent<RectTransform>().pivot = set.Pivot;
                        break;
					case OrientationModifierType.Rotation:						
						// Replaces the whole local rotation with a rotation around Z only, so any
						// X or Y tilt is lost.
						set.Object.transform.localRotation = Quaternion.Euler(0f, 0f, set.zRotationAngle);
						break;
					default:
                        // Reached for enum values not handled above. The entry is skipped and an
                        // error is logged.
                        Debug.LogError("Unknown action");
                        break;
                }
            }
        }

        public IEnumerator TestDimention()
        {
            // Waits one frame, then reapplies the current orientation. It does nothing unless it
            // is started as a coroutine.
            yield return null;
            OnRectTransformDimensionsChange();
        }
    }
    
}
