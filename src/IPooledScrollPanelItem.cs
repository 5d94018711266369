using UnityEngine;

/// <summary>
/// Item of a pooled scroll panel; data is replaced as items are reused.
/// </summary>
public interface IPooledScrollPanelItem
{
    object Data { get; set; }
    GameObject gameObject { get; }    
    Transform transform { get; }    
    void OnShow();
    void OnHide();
}
