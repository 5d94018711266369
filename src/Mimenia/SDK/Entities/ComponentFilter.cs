using System;
using UnityEngine;

namespace Mimenia.SDK.Entities
{
	/// <summary>
	/// Marks an entity that reads filter data; the data is its EntityData's ComponentFilterSettings.
	/// </summary>
	public class ComponentFilter : MonoBehaviour
	{
	}

	/// <summary>
	/// Filter data of one EntityData: its key/value pairs and its chosen database entry.
	/// </summary>
	[Serializable]
	public class ComponentFilterSettings
	{
		public FilterValuesLocalData Values = new FilterValuesLocalData();
		public FilterDatabaseLocalData Database;

		/// <summary>
		/// The filter data of type T, or null.
		/// </summary>
		public T GetValue<T>()
		{
			if ( Values is T values )
				return values;

			if ( Database is T database )
				return database;

			return default( T );
		}
	}
}
