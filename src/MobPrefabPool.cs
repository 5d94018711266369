using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Shows one instance of a character prefab under this object; instances are kept per prefab and
/// shown again on the next Init of the same prefab.
/// </summary>
public class MobPrefabPool : MonoBehaviour
{
    private readonly Dictionary<GameObject, GameObject> instances = new Dictionary<GameObject, GameObject>();

    /// <summary>
    /// The instance shown now, null when none is.
    /// </summary>
    public GameObject CurrentPrefab { get; private set; }

    public void Init(GameObject _prefab)
    {
        Deinit();
        if (_prefab == null)
            return;

        GameObject instance;
        if (!instances.TryGetValue(_prefab, out instance))
        {
            instance = Instantiate(_prefab);
            instance.transform.SetParent(transform, false);
            instance.transform.localPosition = Vector3.zero;
            instances[_prefab] = instance;
        }
        instance.SetActive(true);
        CurrentPrefab = instance;
    }

    public void Deinit()
    {
        if (CurrentPrefab)
            CurrentPrefab.SetActive(false);
        CurrentPrefab = null;
    }
}
