/*
 * An entity that adds nothing to EntityBase.
 */
using Mimenia.SDK.Entities;
using UnityEngine;

public class EntityDefault : EntityBase
{
}
