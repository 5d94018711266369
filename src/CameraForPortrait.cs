/*
 * Sets the game camera's zoom range and its close zoom level from separate portrait and landscape
 * values, chosen by the GUI manager's landscape flag. It subscribes to the global dimension-change
 * event in Awake, applies once straight away, and unsubscribes in OnDestroy. It needs a GameCamera
 * on the same object.
 */
using UnityEngine;
using Mimenia.SDK.GUI;

public class CameraForPortrait : MonoBehaviour
{
    [Header("Zoom for portrait")]
    [Tooltip("Максимальный и минимальный зумы для портретного режима")]
    [SerializeField] private float minZoomForPortrait;
    [SerializeField] private float maxZoomForPortrait;
    [SerializeField][Tooltip("зум при входе в производственные здания")] private float ZoomClosePortrait;

    [Header("Zoom for landscape")]
    [Tooltip("Максимальный и минимальный зумы для Landscape режима")]
    [SerializeField] private float minZoomForLandscape;
    [SerializeField] private float maxZoomForLandscape;
    [SerializeField][Tooltip("зум при входе в производственные здания")] private float ZoomCloselandscape;

    private void Awake()
    {
        GUIManager.OnDimentionChangeGlobal += ChangeResolution;
        ChangeResolution();
    }

    private void OnDestroy()
    {
        GUIManager.OnDimentionChangeGlobal -= ChangeResolution;
    }

    private void ChangeResolution()
    {
        // Changes that arrive while this object is inactive are ignored. The subscription lasts
        // from Awake to OnDestroy, so nothing reapplies them when the object is activated again.
        if(!gameObject.activeSelf)
        {
            return;
        }
        GameCamera camera = GetComponent<GameCamera>();
        if (!GUIManager.isLandscape)
        {
            camera.SetZoomMinMax(minZoomForPortrait, maxZoomForPortrait);
            // The steps run in this order: set the limits, move to the far level, then store the
            // value for the close level.
            camera.Zoom(GameCamera.ZoomLevel.Far, true);
            camera.SetZoomValue(GameCamera.ZoomLevel.Close, ZoomClosePortrait);
        }
        else
        {
            camera.SetZoomMinMax(minZoomForLandscape, maxZoomForLandscape);
            camera.Zoom(GameCamera.ZoomLevel.Far, true);
            camera.SetZoomValue(GameCamera.ZoomLevel.Close, ZoomCloselandscape);
        }    
    }
}
