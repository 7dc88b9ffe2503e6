/*
 * Gives a pushable object a one-time chance to leave behind an object of a configured type.
 * Whether this instance carries a drop at all is rolled once at construction, then saved and
 * restored with the game. Each push of at least one cell rolls the per-move chance. On success it
 * picks a free cell behind the object and its children, creates the drop and plays a sound. It
 * then clears the carry flag so at most one drop happens. Drops pushed by the player can also play
 * a small jump animation.
 */
using UnityEngine;

public class MoveDrop : Behavior {
	public static bool interacting = false;
	private string _drop_type;
	private float _has_drop_type_chance;
	private float _drop_chance_per_move;
	private bool _animate_drop;
	private bool _has_drop_type;
	//-------------------------------------

	//-------------------------------------
	public MoveDrop(JSONObject drop_type, JSONObject has_drop_type_chance, JSONObject drop_chance_per_move, JSONObject animate_drop) {
		_drop_type = drop_type.str;
		_has_drop_type_chance = has_drop_type_chance.n;
		_drop_chance_per_move = drop_chance_per_move.n;
		if(animate_drop != null){
			_animate_drop = animate_drop.b;
		}
		// One roll per instance, e.g. a chance of 0.3 means roughly 30% of such objects carry a
		// drop.
		_has_drop_type = Random.value < _has_drop_type_chance;
	}
	//-------------------------------------

		public override JSONObject addSaveData(DORLERIO_GameObject _gobject, JSONObject _gameobj) {
		JSONObject save_data = new JSONObject();
		save_data.AddField("has_drop_type", _has_drop_type);
		return Funcs.mergeObjects(save_data, base.addSaveData(_gobject, _gameobj));
	}

	public override void getLoadData(DORLERIO_GameObject _gobject, JSONObject _gameobj, JSONObject _behaviorobj) {
		base.getLoadData(_gobject, _gameobj, _behaviorobj);
		if (_behaviorobj) {
			_has_drop_type = _behaviorobj["has_drop_type"].b;
		}
	}

	//-------------------------------------
	public override void init(DORLERIO_GameObject _gobject)
	{
	}
	//-------------------------------------
	public override void pushed(DORLERIO_GameObject _gobject, string _direction, int _distance, bool _pushed_by_player)
	{
		// Tutorial mode never drops anything.
		if (string.Equals(_gobject.game.game_mode, "tutorial")) {
			return;
		}

		if (_distance > 0) {
			if(Main.timed_mode && DORLERIOResources.resource_types.Contains(_drop_type))
			{
				// don't want resources dropping from things destroyed with the hammmer
				return;
			}

			//------------------
			if (_has_drop_type && Random.value < _drop_chance_per_move)
			{
				int dir_x = _gobject.game.directions[_direction]["x"];
				int dir_y = _gobject.game.directions[_direction]["y"];

				// Starts at the pushed object's cell and steps back through any child lying one
				// direction step behind it, so the drop does not land on a child. E.g. pushing
				// right (dir_x 1) with the object at (5,3) and a child at (4,3): 4+1 = 5, so the
				// target becomes (4,3). At most 100 passes are made.
				int expect_x = _gobject.tile.cell_x;
				int expect_y = _gobject.tile.cell_y;

				bool will_clip_child = true;
				int safety_loops_left = 100;
				while (will_clip_child && safety_loops_left-- > 0) {
					will_clip_child = false;
					foreach (DORLERIO_GameObject child in _gobject.the_childs) {
						if (child.tile.cell_x + dir_x == expect_x && child.tile.cell_y + dir_y == expect_y) {
							expect_x = child.tile.cell_x;
							expect_y = child.tile.cell_y;
							will_clip_child = true;
						}
					}
				}

				DORLERIO_GameObject drop = Main.game.board.createObjectAt(expect_x, expect_y, _drop_type);
				if (!Main.timed_mode || !DORLERIOResources.resource_types.Contains(_drop_type)) {
					// Plays a sound named after the drop type, falling back to the default drop
					// sound.
					Sounds.playIfExists("Drop_" + _drop_type, "Drop_default_sound");
				}
				// Cleared so this object drops at most once.
				_has_drop_type = false;

				if (_pushed_by_player && _animate_drop) {
					playDropAnimation(drop);
				}
			}
			//------------------
		}
	}

	private void playDropAnimation(DORLERIO_GameObject _obj) {
		if(_obj == null || _obj.the_ani_sprite == null) {
			return;
		}
		interacting = true;
		// Step count is two cell widths divided by the speed, e.g. width 100 and speed 10 give 20,
		// so each jump uses 10. A full-cell-height jump is followed by a tiny second bounce of
		// cell_height/400.
		int _steps = (int)(2f * Main.game.board.cell_width / _obj.game.generic_speed);
		ProceduralAnimationJumpInPlace a = new ProceduralAnimationJumpInPlace(_obj.game.pa_extra, _obj.the_ani_sprite, _steps / 2f, 1, Main.game.board.cell_height, _obj.the_sprite_ini_y,
			delegate() {
				interacting = false;
				if(_obj != null && _obj.tile != null) {
				ProceduralAnimationJumpInPlace b = new ProceduralAnimationJumpInPlace(_obj.game.pa_extra, _obj.the_ani_sprite, _steps / 2f, 1, Main.game.board.cell_height / 4f / 100, _obj.the_sprite_ini_y, null);
				}
			});
	}
}
