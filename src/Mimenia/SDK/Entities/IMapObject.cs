using Mimenia.SDK.Interfaces;
using UnityEngine;

namespace Mimenia.SDK.Entities
{
    /// <summary>
    /// Базовый интерфейс для объектов игрового мира
    /// </summary>
    public interface IMapObject : IClickable
    {
        /// <summary>
        /// These members match Unity component names, so a MonoBehaviour implements them without
        /// extra code.
        /// </summary>
        GameObject        gameObject         { get; }
        Transform         transform          { get; }
        Vector3           Size               { get; }
        // просто возможность совершать действие по нажатию как таковое, при этом само действие может быть на уровне объекта или компонента
        bool              IsClickable        { get; }
        bool              IsDynamic          { get; }
    }
}
