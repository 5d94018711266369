using System;

namespace Mimenia.SDK.Entities
{
	/// <summary>
	/// Marks an entity class whose objects can be kept hidden by force.
	/// </summary>
	[AttributeUsage( AttributeTargets.Class )]
	public class HideEntitiesAttribute : Attribute
	{
	}
}
