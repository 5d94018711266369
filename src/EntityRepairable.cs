using System;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Tools;

/// <summary>
/// An entity that may stand broken (filter value "broken") until repaired: Repair() starts the
/// work, which takes "repair" seconds of Clocks.time; then it is repaired and OnRepaired fires.
/// </summary>
public class EntityRepairable : EntityBase, IUnlockable
{
	public event Action<IUnlockable> OnRepaired;

	private long repairFinishTime;

	public bool IsRepaired { get; private set; } = true;

	public bool IsRepairing => repairFinishTime > 0;

	public int RepairTime => FilterValues.GetValue( EntityData, "repair", 0 );

	protected override void Init()
	{
		base.Init();
		IsRepaired = !FilterValues.GetValue( EntityData, "broken", false );
	}

	public void Repair()
	{
		if ( IsRepaired || IsRepairing )
			return;

		repairFinishTime = Clocks.time + RepairTime;
		if ( RepairTime <= 0 )
			RepairFinish();
		else
			Clocks.Subscribe( this, repairFinishTime, RepairFinish );
	}

	private void RepairFinish()
	{
		Clocks.Unsubscribe( this );
		repairFinishTime = 0;
		IsRepaired = true;
		OnRepaired.Execute( this );
	}

	public override void Destroy( bool _isClearing = false, bool _removeViewObject = true )
	{
		Clocks.Unsubscribe( this );
		base.Destroy( _isClearing, _removeViewObject );
	}

	public override JsonObject Serialize()
	{
		JsonObject data = base.Serialize();
		data["rp"] = IsRepaired;
		if ( IsRepairing )
			data["rf"] = repairFinishTime;

		return data;
	}

	public override void Deserialize( JsonObject _data )
	{
		base.Deserialize( _data );
		IsRepaired = _data.Get( "rp", IsRepaired );
		repairFinishTime = _data.Get( "rf", 0L );

		// A repair that ended while away finishes on the next clock tick, after the load.
		if ( IsRepairing )
			Clocks.Subscribe( this, repairFinishTime, RepairFinish );
	}
}
