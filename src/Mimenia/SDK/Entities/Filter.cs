using System;
using System.Collections.Generic;

namespace Mimenia.SDK.Entities
{
	/// <summary>
	/// Access to the per-entity data of a filter: TLocal is what each EntityData holds in its
	/// ComponentFilterSettings, TGlobal names the filter it belongs to.
	/// </summary>
	public static class Filter<TGlobal, TLocal> where TLocal : class
	{
		public static TLocal GetLocals( EntityData _data )
		{
			ComponentFilterSettings settings = _data.GetSettings<ComponentFilterSettings>();
			return settings != null ? settings.GetValue<TLocal>() : null;
		}
	}

	/// <summary>
	/// Reads the key/value filter values of an EntityData.
	/// </summary>
	public static class FilterValues
	{
		public static T GetValue<T>( EntityData _data, string _key, T _defaultValue )
		{
			FilterValuesLocalData locals = Filter<FilterValuesGlobalData, FilterValuesLocalData>.GetLocals( _data );
			return locals != null ? locals.GetValue( _key, _defaultValue ) : _defaultValue;
		}
	}

	/// <summary>
	/// The key/value filter itself; its values are kept per EntityData in FilterValuesLocalData.
	/// </summary>
	public class FilterValuesGlobalData
	{
	}

	/// <summary>
	/// Key/value pairs of one EntityData. A value is a number or a reference to an asset (an
	/// ItemData, an EntityData, ...).
	/// </summary>
	[Serializable]
	public class FilterValuesLocalData
	{
		[Serializable]
		public class Entry
		{
			public string Key;
			public float Number;
			public UnityEngine.Object Reference;
		}

		public List<Entry> Entries = new List<Entry>();

		public T GetValue<T>( string _key )
		{
			return GetValue( _key, default( T ) );
		}

		/// <summary>
		/// A reference is returned as it is; a number is converted to T (int, float, bool, enums). A
		/// missing key gives the default.
		/// </summary>
		public T GetValue<T>( string _key, T _defaultValue )
		{
			Entry entry = Entries.Find( _e => _e.Key == _key );
			if ( entry == null )
				return _defaultValue;

			if ( entry.Reference != null )
				return ( T ) ( object ) entry.Reference;

			return entry.Number.Cast( _defaultValue );
		}
	}

	/// <summary>
	/// A database entry (a task generator, an item, ...) chosen for an EntityData.
	/// </summary>
	[Serializable]
	public class FilterDatabaseLocalData
	{
		public DatabaseEntry Entry;
	}
}
