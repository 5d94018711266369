/*
 * A Unity property attribute with no data that can be applied only to fields.
 */
using System;
using UnityEngine;

[AttributeUsage(AttributeTargets.Field)]
public class VectorPositionerAttribute : PropertyAttribute { }
