using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public enum MaterialType
{
    UINormal,
    UIAdditive,
    Grayscale,
    GrayscaleAdditive
}

public enum SpriteMode
{
    Normal,
    Additive
}

/// <summary>
/// Shared interface materials, one per type, made on first use.
/// </summary>
public static class Materials
{
    private static readonly Dictionary<MaterialType, Material> registry = new Dictionary<MaterialType, Material>();

    public static Material Get(MaterialType _type)
    {
        Material material;
        if (!registry.TryGetValue(_type, out material))
        {
            material = new Material(Graphic.defaultGraphicMaterial) { name = _type.ToString() };
            registry[_type] = material;
        }
        return material;
    }

    /// <summary>
    /// The counterpart of the material for the mode: grayscale stays grayscale, anything else
    /// becomes the normal or the additive interface material.
    /// </summary>
    public static Material Swap(Material _material, SpriteMode _mode)
    {
        bool isAdditive = _mode == SpriteMode.Additive;
        if (_material == Get(MaterialType.Grayscale) || _material == Get(MaterialType.GrayscaleAdditive))
            return Get(isAdditive ? MaterialType.GrayscaleAdditive : MaterialType.Grayscale);
        return Get(isAdditive ? MaterialType.UIAdditive : MaterialType.UINormal);
    }
}
