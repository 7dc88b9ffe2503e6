/*
 * A grave records the career it was created in and shows an age animation based on how many
 * careers have passed since, capped at 4. The career number is saved and restored. Interacting
 * whitens the screen around the hero and the grave and shows a short list of that career's events.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Grave : Behavior{
	public int career;
	
	public Grave() : base() {}
	
	public static int current_full_career = -1;
	public override void behaviourCreated( DORLERIO_GameObject _gobject ){
		// Takes the static current_full_career at creation; getLoadData overwrites it when saved
		// data exists.
		career = current_full_career;
	}
	
	public override void init( DORLERIO_GameObject _gobject ){
		// Example: a grave made in career 2 and seen in career 7 gives 5, which is capped to
		// age_4.
		int age = Main.current_full_career - career;
		age = Math.Min( age, 4 );
		_gobject.requestAnimation( "age_" + age );
	}
	
	public override JSONObject addSaveData( DORLERIO_GameObject _gobject, JSONObject _gameobj ){
		JSONObject obj = new JSONObject();
		obj.AddField( "grave_career", career );
		obj.AddField( "saved", true );
		return Funcs.mergeObjects( obj, base.addSaveData( _gobject, _gameobj ) );
	}
	
	public override void getLoadData( DORLERIO_GameObject _gobject, JSONObject _gameobj, JSONObject _behaviorobj ){
		base.getLoadData( _gobject, _gameobj, _behaviorobj );
		// Older save data without the saved flag keeps the career set at creation.
		if( !_behaviorobj["saved"].b ){ return; }
		career = Funcs.JSONToInt( _behaviorobj["grave_career"] );
	}
	
	public override void interact( DORLERIO_GameObject _gobject ){
		Doctor.interacting = true;
		_gobject.game.the_ui.showWhite( 0xFFFFFF );
		_gobject.game.the_ui.addWhiteObject( _gobject.game.hero );
		_gobject.game.the_ui.addWhiteObject( _gobject );
		List<string> al = Main.npcs.getCareerEvents( career );
		al.Insert( 0, Assets.translate("grave_line_1") );
		string ret_str = "";
		for( int i=0; i<Mathf.Min(al.Count-1,3); i++ ){
			ret_str += al[i] + "\n";
		}
		if( al.Count > 0 ){ ret_str += al[al.Count-1]; }
		_gobject.game.the_ui.doStatusEffectDarkHouse( ()=>{
			Doctor.interacting = false;
			_gobject.game.the_ui.hideWhite();
		}, ret_str );
	}
}
