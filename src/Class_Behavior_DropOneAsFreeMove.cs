/*
 * Each loop, unless the object is grabbed, stunned or has already moved this turn, it drops
 * everything it carries: each item is cleared and stops floating, the carrier plays its throw
 * animation and adjacencies are recomputed.
 */
using UnityEngine;
using System.Collections.Generic;


public class DropOneAsFreeMove : Behavior 
{
	public DropOneAsFreeMove ()
	{
	}
	
	public override void  loop (DORLERIO_GameObject _gobject)
	{
		if(_gobject.grabed_by != null){
			return;
		}
		if(_gobject.hasBehaviorType("Stunned")){
			return;
		}
		if(_gobject.hasMovedThisTurn()){
			return;
		}
		
			tryToDrop(_gobject);
	}
	
	private void  dropAll (DORLERIO_GameObject _gobject)
	{
		// Iterates over a copy so that clearing items cannot disturb the loop.
		List<DORLERIO_GameObject> _items_queue = new List<DORLERIO_GameObject>(_gobject.items);
		
		foreach(DORLERIO_GameObject _target in _items_queue){
			dropTarget(_gobject,_target);
		}
	} //dropAll()
	
	private void  tryToDrop (DORLERIO_GameObject _gobject)
	{
		if(_gobject.items.Count<=0){
			return;
		}
		dropAll(_gobject);
	}
	
	private void  dropTarget (DORLERIO_GameObject _gobject,DORLERIO_GameObject _target)
	{
		_gobject.clearItem(_target);
		_target.stopFloating(true);

		string _animation_name ="throw";
		_gobject.requestAnimation(_animation_name,1,0,0);

		_gobject.game.updateAdjancencies();
	}
}
