/*
 * A stopping area on a unit path: a rectangle of Size centred on the transform, with a wait range,
 * optional animation states and a Users count that UnitPath reads. It maps a random or given local
 * point to world space or to another transform's space.
 */
using UnityEngine;

public class UnitPathPosition : MonoBehaviour
{
    [Tooltip("Шанс на использование анимаций из списка области")]
    [Range(0, 100)] public byte StateChance;

    [Tooltip("Размер области")] public Vector2 Size = new Vector3(1, 1);

    [Tooltip("Приблизительное время, в течении которого моб будет стоять на точке")]
    public FloatPair Wait = new FloatPair(2, 4.5f);

    [Tooltip("Список возможных анимаций")] public UnitAppearance.AnimationState[] States = new UnitAppearance.AnimationState[0];

    public int Users;

    public Vector3 Center => transform.position;

    public Vector3 GetRandomPoint(bool _local = false, Transform _target = null)
    {
        // Offsets lie within plus or minus half of Size on local X and Z, with Y at zero.
        var rnd = new Vector3((UnityEngine.Random.value - 0.5f) * Size.x, 0, (UnityEngine.Random.value - 0.5f) * Size.y);
        return GetPoint(rnd, _local, _target);
    }

    public Vector3 GetPoint(Vector3 _point, bool _local = false, Transform _target = null)
    {
        // When a local result is requested but no target is given, the point comes back unchanged.
        // When a target is given, the point goes through world space into the target's space.
        if (_local && _target == null)
        {
            return _point;
        }
        _point = transform.TransformPoint(_point);
        if (_local == false)
        {
            return _point;
        }
        return _target.InverseTransformPoint(_point);
    }
}
