/// <summary>
/// Stuns an object for a number of turns, and Stalker's loop skips every move while it is present.
/// The creation turn is recorded and saved, and loop removes the behaviour once current_turn
/// exceeds created + turns - 2. For example, with 3 turns created at turn 10, it is removed at turn
/// 12.
/// </summary>
public class Stunned : Behavior
{
	private int _turns = 0;
	private int _turn_created = 0;

	public Stunned(JSONObject turns)
	{
		_turns = Funcs.JSONToInt(turns);
	}

	public override void init(DORLERIO_GameObject _gobject)
	{
	}

	public override void behaviourCreated(DORLERIO_GameObject _gobject)
	{
		_turn_created = _gobject.game.current_turn;
	}

	public override JSONObject addSaveData(DORLERIO_GameObject _gobject, JSONObject _gameobj)
	{
		JSONObject jsonObject = new JSONObject();
        jsonObject.AddField("turn_created", _turn_created);
		return Funcs.mergeObjects(jsonObject, base.addSaveData(_gobject, _gameobj));
	}

	public override void getLoadData(DORLERIO_GameObject _gobject, JSONObject _gameobj, JSONObject _behaviorobj)
	{
		base.getLoadData(_gobject, _gameobj, _behaviorobj);
		if (_behaviorobj != null)
		{
			_turn_created = Funcs.JSONToInt(_behaviorobj.GetField("turn_created"));
		}
	}

	public override void loop(DORLERIO_GameObject _gobject)
	{
		if (_gobject.game.current_turn > _turn_created + _turns - 2)
		{
			_gobject.removeBehaviour(this);
		}
	}
}
