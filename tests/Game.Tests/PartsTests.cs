/*
 * Drives two game parts directly instead of through a scripted run: a sprite's animation playback
 * with its callback, and the room graph of generated worlds. Each test calls LiveGame.get() first.
 * The animation test then advances frames with send, and the world test builds each World on
 * Main.game.
 */
using System.Collections.Generic;
using Xunit;

// The parts every job goes through, in the game as Program joins it: animations, the world's rooms.
public class PartsTests {

	[Fact]
	public void anAnimationPlaysItsLoopsThenCallsBackAndAnswersFromItsData() {
		LiveGame _game = LiveGame.get();
		GenericAnimationSprite _hero = Assets.getGenericSprite("hero", "modular");
		Assert.True(_hero.isAnimation("idle1"));
		Assert.False(_hero.isAnimation("fly"));
		Assert.True(_hero.hasVariation("idle"));
		Assert.False(_hero.hasVariation("fly"));
		int _done = 0;
		// Asks for two loops of "bump". After a 2-frame wait the callback has not fired yet. After
		// 60 more frames it has fired exactly once.
		_hero.playAnimation("bump", 2, 0, 0, delegate { _done++; });
		Assert.Equal("bump", _hero.getCurrentAnimation());
		_game.send("wait 2");
		Assert.Equal(0, _done);
		_game.send("wait 60");
		Assert.Equal(1, _done);
		_hero.dispose();
	}

	[Fact]
	public void generatedYearsJoinTheirRoomsBothWaysCountTheirKidsAndAskNoKeyGroupThatCollapses() {
		LiveGame.get();
		JSONObject _types = Assets.getConfig("object_types");
		// The checks are repeated over twenty freshly generated 3x3 worlds. generate must call its
		// completion delegate before it returns, which _ready confirms.
		for (int _year = 0; _year < 20; _year++) {
			World _world = new World(Main.game, 3, 3);
			bool _ready = false;
			_world.generate(delegate { _ready = true; }, null);
			Assert.True(_ready);
			int _kids = 0;
			for (int _x = 0; _x < 3; _x++) {
				for (int _y = 0; _y < 3; _y++) {
					_kids += _world.countObjectsOfType(_x, _y, "kid") + _world.countObjectsOfType(_x, _y, "needy_kid");
					List<JSONObject> _doors = _world.getDoors(_x, _y);
					Assert.NotEmpty(_doors);
					foreach (JSONObject _door in _doors) {
						int _to_x = (int)_door["data"]["dest_room_x"].i, _to_y = (int)_door["data"]["dest_room_y"].i;
						// Each door's destination must be an adjacent room (roomDist 1), and that
						// room must hold a door leading back to this one.
						Assert.Equal(1, _world.roomDist(_x, _y, _to_x, _to_y));
						Assert.Contains(_world.getDoors(_to_x, _to_y), _back => _back["data"]["dest_room_x"].i == _x && _back["data"]["dest_room_y"].i == _y);
						foreach (JSONObject _key in _door["data"]["keys"].list) {
							JSONObject _collapse = _types[_key["type"].str]["collapse_after"];
							// A key group's num may not exceed its object type's collapse_after,
							// when the type defines one. The key itself is the failure message.
							Assert.True(_collapse == null || _key["num"].i <= _collapse.i, _key.ToString());
						}
					}
				}
			}
			Assert.True(_kids > 0);
			// The kid and needy_kid counts summed over all nine rooms must equal
			// objects_to_rescue.
			Assert.Equal(_kids, _world.objects_to_rescue);
			_world.destroy();
		}
	}
}
