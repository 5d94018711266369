namespace Mimenia.SDK.Entities
{
	/// <summary>
	/// A repairable entity that unlocks once, when it is repaired and its player (the current one)
	/// reaches the filter value "level"; OnUnlocked runs then and the unlock is saved.
	/// </summary>
	public class EntityUnlockable : EntityRepairable
	{
		private bool isUnlocked;

		public int GetUnlockLevel()
		{
			return FilterValues.GetValue( EntityData, "level", 0 );
		}

		protected virtual void OnUnlocked()
		{
		}

		public override void Start()
		{
			base.Start();
			PlayerExperience.LevelUpEvent += OnLevelUp;
			OnRepaired += OnRepairDone;
			CheckUnlock();
		}

		public override void Destroy( bool _isClearing = false, bool _removeViewObject = true )
		{
			PlayerExperience.LevelUpEvent -= OnLevelUp;
			OnRepaired -= OnRepairDone;
			base.Destroy( _isClearing, _removeViewObject );
		}

		private void OnLevelUp( int _level )
		{
			CheckUnlock();
		}

		private void OnRepairDone( IUnlockable _unlockable )
		{
			CheckUnlock();
		}

		private void CheckUnlock()
		{
			if ( isUnlocked || !IsRepaired || !Player.IsCurrent() || Player.level < GetUnlockLevel() )
				return;

			isUnlocked = true;
			OnUnlocked();
		}

		public override JsonObject Serialize()
		{
			JsonObject data = base.Serialize();
			if ( isUnlocked )
				data["ul"] = true;

			return data;
		}

		public override void Deserialize( JsonObject _data )
		{
			base.Deserialize( _data );
			isUnlocked = _data.Get( "ul", false );
		}
	}
}
