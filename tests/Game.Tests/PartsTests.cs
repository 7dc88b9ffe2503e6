using System.Collections.Generic;
using Xunit;

// The parts every job goes through, in the game as Program joins it: animations, the help box, the world's rooms.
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
		_hero.playAnimation("bump", 2, 0, 0, delegate { _done++; });
		Assert.Equal("bump", _hero.getCurrentAnimation());
		_game.send("wait 2");
		Assert.Equal(0, _done);
		_game.send("wait 60");
		Assert.Equal(1, _done);
		_hero.dispose();
	}

	[Fact]
	public void aHelpBoxShowsItsTextAndAClickedOptionRunsAndClosesIt() {
		LiveGame _game = LiveGame.get();
		string _picked = null;
		Main.game.the_ui.showHelpBox("Which way?", -1, -1, new List<DialogOption> {
			new DialogOption("North road", delegate { _picked = "north"; Main.game.the_ui.hideHelpBox(); }),
			new DialogOption("South road", delegate { _picked = "south"; Main.game.the_ui.hideHelpBox(); })
		}, -9999);
		string _shown = _game.output("wait 2", "screen");
		Assert.Contains("UI Help Box", _shown);
		Assert.Contains("\"Which way?\"", _shown);
		Assert.Contains("\"South road\"", _shown);
		_game.send("click South road", "wait 30");
		Assert.Equal("south", _picked);
		Assert.DoesNotContain("UI Help Box", _game.output("screen"));
	}

	[Fact]
	public void aGeneratedYearJoinsItsRoomsBothWaysAndCountsItsKids() {
		LiveGame.get();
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
					Assert.Equal(1, _world.roomDist(_x, _y, _to_x, _to_y));
					Assert.Contains(_world.getDoors(_to_x, _to_y), _back => _back["data"]["dest_room_x"].i == _x && _back["data"]["dest_room_y"].i == _y);
				}
			}
		}
		Assert.True(_kids > 0);
		Assert.Equal(_kids, _world.objects_to_rescue);
		_world.destroy();
	}

	[Fact]
	public void aRoomSavedAfterAChangeLoadsBackTheSame() {
		LiveGame.get();
		World _world = new World(Main.game, 3, 3);
		_world.generate(delegate { }, null);
		Board _board = Board.createEmptyBoard(Main.game);
		Assert.True(_world.load(_board, 1, 0, false, true));
		Assert.False(_world.load(_board, 5, 5, false, true));
		_world.load(_board, 1, 0, false, true);
		_board.removeObjectAt(4, 4);
		_board.createObjectAt(4, 4, "apple");
		_world.save(_board, 1, 0);
		List<string> _saved = roomContent(_world);
		Assert.Contains("apple 4,4", _saved);
		Board _again = Board.createEmptyBoard(Main.game);
		_world.load(_again, 1, 0, false, true);
		_world.save(_again, 1, 0);
		Assert.Equal(_saved, roomContent(_world));
		_world.destroy();
	}

	private static List<string> roomContent(World _world) {
		List<string> _content = new List<string>();
		foreach (JSONObject _obj in _world.serialize()["rooms"]["1_0"]["objects"].list) {
			_content.Add(_obj["type"].str + " " + _obj["cell_x"].i + "," + _obj["cell_y"].i);
		}
		_content.Sort();
		return _content;
	}
}
