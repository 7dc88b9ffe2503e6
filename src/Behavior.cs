/*
 * Base class for per-object behaviours. Every event hook is virtual and does nothing by default,
 * so subclasses override only the events they handle. The shouldForce queries default to false,
 * leaving movement rules unchanged unless overridden. Saving and loading here cover only color and
 * pfx.
 */
using System;

public class Behavior
{
	public string id;
	public uint color;
	public string pfx;
	public Behavior (){}
	
	/// <summary>
	/// Writes color widened to long, plus pfx; id is not included.
	/// </summary>
	public virtual JSONObject addSaveData(DORLERIO_GameObject _gobject, JSONObject _gameobj)
	{
		JSONObject js = new JSONObject();
		
		js.AddField("color", (long)color);
		js.AddField("pfx", pfx);
		
		return js;
	}
	
	/// <summary>
	/// Accepts color either as a non-empty hex string, where "FF8800" gives 16746496, or as an
	/// integer. A null behaviour object leaves both fields untouched.
	/// </summary>
	public virtual void getLoadData(DORLERIO_GameObject _gobject, JSONObject _gameobj, JSONObject _behaviorobj)
	{
		if(_behaviorobj != null)
		{
			if(_behaviorobj.GetField("color").type == JSONObject.Type.STRING && _behaviorobj.GetField("color").str != string.Empty)
				color = Convert.ToUInt32(_behaviorobj.GetField("color").str, 16);
			else
				color = (uint)_behaviorobj.GetField("color").i;
			
			pfx = _behaviorobj.GetField("pfx").str;
		}
	}

	public virtual void behaviourCreated(DORLERIO_GameObject _gobject)
	{}

	public virtual void init(DORLERIO_GameObject _gobject)
	{}

	public virtual void loop(DORLERIO_GameObject _gobject)
	{}

	public virtual void grabbed(DORLERIO_GameObject _gobject)
	{}

	public virtual void pushed(DORLERIO_GameObject _gobject, string _direction, int _distance, bool _pushed_by_player)
	{}

	public virtual void afterPushed(DORLERIO_GameObject _gobject, string _direction, int _distance, bool _pushed_by_player, bool _charge_push = false)
	{}

	public virtual void stepedOver(DORLERIO_GameObject _gobject)
	{}

	public virtual void stepedOut(DORLERIO_GameObject _gobject)
	{}

	public virtual void destroyed(DORLERIO_GameObject _gobject)
	{}

	public virtual void tryToRescue(DORLERIO_GameObject _gobject)
	{}

	public virtual void interact(DORLERIO_GameObject _gobject)
	{}

	public virtual void update(DORLERIO_GameObject _gobject)
	{}

	public virtual void beforeStalkerMove(DORLERIO_GameObject _gobject, string _direction)
	{}

	public virtual void afterStalkerMove(DORLERIO_GameObject _gobject, string _direction)
	{}

	public virtual bool shouldForceAllowStalkerMove(DORLERIO_GameObject _gobject, string _direction)
	{
		return false;
	}
	
	public virtual bool shouldForceDisallowStalkerMove(DORLERIO_GameObject _gobject, string _direction)
	{
		return false;
	}

	public virtual void beforeRandomMove(DORLERIO_GameObject _gobject, string _direction)
	{}

	public virtual void afterRandomMove(DORLERIO_GameObject _gobject, string _direction)
	{}

	public virtual bool shouldForceAllowRandomMove(DORLERIO_GameObject _gobject, string _direction)
	{
		return false;
	}
	
	public virtual bool shouldForceDisallowRandomMove(DORLERIO_GameObject _gobject, string _direction)
	{
		return false;
	}

	public virtual bool dontLoopOutsideNormalLimits()
	{
		return true;
	}
}
