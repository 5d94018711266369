/*
 * Rotates this object around Z to one of two angles, chosen by the GUI manager's landscape flag.
 * It reapplies the rotation on each global dimension change while enabled.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Mimenia.SDK.GUI;

public class RotateInPortrait : MonoBehaviour
{
    public float portraitRotation;
    public float landscapeRotation;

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
        // The coroutine is started only when the object is active in the hierarchy, because Unity
        // cannot run coroutines on an inactive object.
        if(gameObject.activeInHierarchy)
        StartCoroutine(lateRotate());
    }

   IEnumerator lateRotate()
	{
        // The rotation is applied one frame after the change, and it reads the orientation flag at
        // that later moment.
        yield return null;
        float z = GUIManager.isLandscape ? landscapeRotation : portraitRotation;

        this.transform.localRotation = Quaternion.Euler(0f, 0f, z);
    }
}
