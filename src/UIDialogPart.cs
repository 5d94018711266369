/*
 * Base for components that make up one part of a dialog.
 */
using UnityEngine;

public abstract class UIDialogPart : MonoBehaviour
{
    public abstract void Init(UIDialog _owner, UIDialog.Data _data, ref System.Action _onClosed);

    public virtual void OnDisable() { }
}
