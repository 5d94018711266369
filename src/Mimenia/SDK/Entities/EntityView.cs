using UnityEngine;

namespace Mimenia.SDK.Entities
{
	/// <summary>
	/// Root of an entity's view object; points back to the entity while it shows it.
	/// </summary>
	public class EntityView : MonoBehaviour
	{
		[Tooltip( "Walk path of units inside this view (a yard's animals)" )]
		public UnitPath Path = new UnitPath();

		public EntityBase Entity { get; set; }
	}
}
