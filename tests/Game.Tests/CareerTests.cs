/*
 * End-to-end career tests: each test builds one command script from the shared Commands pieces,
 * runs it in a fresh GameRun, and checks the text screens the run printed and the JSON save it
 * left in the run's home. Scripts are layered static arrays, so FIRST_YEAR feeds YEAR_1_ENDED and
 * YEAR_15 feeds the shrine test, and each appended "screen" adds one entry to the array the
 * asserts index. The throw tests run twice: a first run reads the objects' cells from one screen,
 * then walk and throwAgainst turn them into arrow keys that a second run replays on the same
 * start.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Text.Json;
using Xunit;
using static Commands;

public class CareerTests {

	static readonly string[] SKIP_TUTORIAL = cat(cheat(10, "Skip tutorial / Back to town"), new[] { "wait 140" });
	// from the town's fountain to the easy petitioner at the house, and yes
	static readonly string[] FIRST_YEAR = cat(StartTests.BOOT_TO_TUTORIAL, SKIP_TUTORIAL, TO_FIRST_YEAR);
	// the mayor stands above the hero: bump him and say yes
	static readonly string[] END_YEAR = { "UpArrow", "wait 30", "screen", "click Yes", "wait 60", "screen" };
	/// <summary>
	/// Yields four screens in this order: the mayor's question, the answer after Yes, the
	/// year-passing scene after 300 frames, and the next year's house after the S presses.
	/// </summary>
	static readonly string[] YEAR_1_ENDED = cat(FIRST_YEAR, TELEPORT_LESSON, END_YEAR, S6, new[] { "wait 300", "screen", "Space", "wait 120" }, keys("S", 8, 30), new[] { "wait 100", "screen" });
	// from the house's door (after "Jump to year") to the petitioners, after a "Jump to year 15"
	static readonly string[] YEAR_15 = cat(StartTests.BOOT_TO_TUTORIAL, SKIP_TUTORIAL, cheat(10, "Jump to year", "Year 15"), new[] { "wait 290", "Space", "wait 120" }, S6, new[] { "wait 100" });

	/// <summary>
	/// The board's part of a screen is everything before the first "the_ui"; if that marker is
	/// missing, IndexOf gives -1 and Substring throws.
	/// </summary>
	static string board(string _screen) {
		return _screen.Substring(0, _screen.IndexOf("the_ui"));
	}

	[Fact]
	public void theTeleportLessonLeadsThroughTheOptionsToTheMayor() {
		// Screens in order: after the first year, after six S presses, with the options open,
		// after the teleport, and after six more S presses.
		string[] _s = runScreens(new GameRun(), FIRST_YEAR, new[] { "screen" }, S6, new[] { "screen", "O", "wait 20", "screen", "click Teleport to the mayor", "wait 150", "screen" }, S6, new[] { "screen" });
		Assert.Contains("Open the options to teleport.", _s[0]);
		Assert.Contains("[ui_arrow_up:idle1]", _s[1]);
		Assert.Contains("Teleport to the mayor", _s[2]);
		Assert.DoesNotContain("Restart life", _s[2]);
		Assert.Contains("Use the options to teleport home.", _s[3]);
		float[] _hero = StartTests.heroAt(_s[4]);
		// The mayor's shadow must share the hero's x and sit 1.35 higher, one cell above, with y
		// rounded to two places as the screen prints it.
		Assert.Contains("[mayor_shadow] at " + _hero[0].ToString(CultureInfo.InvariantCulture) + "," + System.Math.Round(_hero[1] + 1.35, 2).ToString(CultureInfo.InvariantCulture), _s[4]);
		Assert.DoesNotContain("UI Dialogue", _s[4]);
	}

	[Fact]
	public void theMayorsYesEndsTheYearAndTheYearPassingSceneShowsTheNextYear() {
		GameRun _game = new GameRun();
		string[] _s = runScreens(_game, YEAR_1_ENDED);
		Assert.Contains("Not enough children are home. End the year anyway?", _s[0]);
		Assert.Contains("Too many children are lost! Be careful.", _s[1]);
		Assert.Contains("Another year has passed.", _s[2]);
		Assert.Contains("\"•14•\"", _s[2]);
		Assert.Contains("\"years left.\"", _s[2]);
		Assert.Contains("Energy kept: 50", _s[2]);
		// Carriage returns are dropped so the two-line expectation also matches output with
		// Windows line endings.
		Assert.Contains("Year Text\n              Text \"2\"", _s[3].Replace("\r", ""));
		Assert.Contains("[petitioner_1:", _s[3]);
		Assert.Contains("[house_exterior_path_left]", _s[3]);
		JsonElement _save = save(_game.home);
		Assert.Equal(1, _save.GetProperty("current_year").GetInt32());
		Assert.Equal(1, _save.GetProperty("number_of_disasters").GetInt32());
	}

	[Fact]
	public void aSecondDisasterKillsAndTheShrineBringsTheYearBackInTheHouseUntilItIsDeleted() {
		string[] _to_year_2 = cat(TO_SECOND_YEAR, new[] { "wait 300", "LeftArrow", "wait 15" });
		// YEAR_1_ENDED gives screens 0 to 3 and END_YEAR gives 4 and 5, so the second year's
		// outcome starts at index 6.
		string[] _s = runScreens(new GameRun(), YEAR_1_ENDED, _to_year_2, END_YEAR, new[] { "wait 340", "screen", "S", "wait 600", "Space", "wait 100", "screen",
			"click OK", "wait 30", "RightArrow", "wait 30", "screen", "click Delete the checkpoint", "wait 30", "RightArrow", "wait 30", "screen" });
		Assert.Contains("Sent away by the mayor.", _s[6]);
		Assert.Contains("The shrine brought you back.", _s[7]);
		Assert.Contains("[shrine_home:", _s[7]);
		Assert.Contains("Year Text\n              Text \"2\"", _s[7].Replace("\r", ""));
		Assert.Contains("The shrine keeps your checkpoint.", _s[8]);
		Assert.Contains("The shrine is not in use.", _s[9]);
	}

	[Fact]
	public void yearFifteenEndsTheCareerWithTheDeathSceneAndCreditsThenANewCareer() {
		GameRun _game = new GameRun();
		// YEAR_15 prints nothing, so screen 0 is the petitioner's question, 1 and 2 come from
		// END_YEAR, and 3 to 5 are the scenes that follow.
		string[] _s = runScreens(_game, YEAR_15, keys("RightArrow", 5, 10), keys("UpArrow", 4, 10), new[] { "RightArrow", "wait 30", "screen", "click Yes", "wait 200" }, TELEPORT_LESSON, END_YEAR, S6,
			new[] { "wait 300", "screen", "wait 170", "screen", "wait 400", "screen" }, keys("Space", 4, 10), new[] { "wait 60" });
		Assert.Contains("Children are lost. Will you go to the forest?", _s[0]);
		Assert.Contains("A long life in the forest.", _s[3]);
		Assert.Contains("[avatar:", _s[3]);
		Assert.Contains("Game design", _s[4]);
		Assert.Contains("A new ranger comes to town.", _s[5]);
		JsonElement _save = save(_game.home);
		Assert.Equal(1, _save.GetProperty("current_career").GetInt32());
		Assert.Equal(1, _save.GetProperty("current_full_career").GetInt32());
		Assert.Equal(0, _save.GetProperty("current_year").GetInt32());
		Assert.Contains("\"grave\"", _save.ToString());
		Assert.True(_save.GetProperty("training_complete").GetBoolean());
	}

	// the board's objects by their shadows, as cells
	static List<(string type, int x, int y)> objects(string _screen) {
		// Shadows give one cell per object: x is round((x - 0.98) / 1.35) and y is round(-y /
		// 1.35) + 1. For example, a shadow at 5.03,-2.7 maps to (3,3), the top-left corner of the
		// area walk allows.
		return Regex.Matches(board(_screen), @"\[(\w+)_shadow\] at ([-\d.]+),([-\d.]+)").Select(_m => (_m.Groups[1].Value,
			(int)System.Math.Round((float.Parse(_m.Groups[2].Value, CultureInfo.InvariantCulture) - 0.98f) / 1.35f),
			(int)System.Math.Round(-float.Parse(_m.Groups[3].Value, CultureInfo.InvariantCulture) / 1.35f) + 1)).ToList();
	}

	/// <summary>
	/// STEPS keeps ARROWS' order, so STEPS[0] is the bump used when no direction is found.
	/// </summary>
	static readonly (int dx, int dy, string key)[] STEPS = ARROWS.Select(_a => (_a.Value.x, _a.Value.y, _a.Key)).ToArray();

	// the arrow keys that walk the hero (carrying something `_held` cells away) to a cell where `_goal` holds
	static string[] walk(List<(string type, int x, int y)> _objects, (int x, int y) _from, (int x, int y) _held, System.Func<(int x, int y), bool> _goal, params (int x, int y)[] _carried) {
		// A cell is walkable inside columns 3 to 10 and rows 3 to 8 when it is one of _carried or
		// holds no object other than the hero, so the hero's own cell counts as free.
		System.Func<(int x, int y), bool> free = _c => _c.x >= 3 && _c.x <= 10 && _c.y >= 3 && _c.y <= 8 && (_carried.Contains(_c) || !_objects.Any(_o => _o.x == _c.x && _o.y == _c.y && _o.type != "hero"));
		// With _held at (0,0) nothing is carried; otherwise the cell the held object would move
		// into must be free as well. walkKeys searches breadth-first, so the walk is a shortest
		// one.
		var _keys = walkKeys(_from, _goal, (_at, _next) => free(_next) && (_held == (0, 0) || free((_next.x + _held.x, _next.y + _held.y))));
		// The exception is how callers learn there is no way: they catch it and try another
		// direction.
		return paced(_keys ?? throw new System.Exception("no way"), 15);
	}

	[Fact]
	public void anOfferAtTheForestShrineSetsTheCheckpointAndRestartingLifeResetsIt() {
		string[] _to_shrine = cat(YEAR_15, keys("RightArrow", 6, 10), new[] { "wait 20", "click Yes", "wait 200" }, TELEPORT_LESSON,
			cheat(10, "get 50 resources of each", "Close"), cheat(10, "Add object to current board >>", "NEXT PAGE ->", "NEXT PAGE ->", "NEXT PAGE ->", "shrine_forest"), new[] { "wait 20" });
		// This first run only reads where the hero and the added shrine stand; the second run
		// replays the same script and expects the same board.
		var _objects = objects(runScreens(new GameRun(), _to_shrine, new[] { "screen" })[0]);
		var _hero = _objects.First(_o => _o.type == "hero");
		var _shrine = _objects.First(_o => _o.type == "shrine_forest");
		var _bump = STEPS[0];
		string[] _walk = null;
		// The first direction whose cell behind the shrine can be reached wins; pressing its key
		// from that cell bumps the shrine.
		foreach (var _step in STEPS) {
			try {
				_walk = walk(_objects, (_hero.x, _hero.y), (0, 0), _c => _c == (_shrine.x - _step.dx, _shrine.y - _step.dy));
				_bump = _step;
				break;
			} catch (System.Exception) {}
		}
		GameRun _game = new GameRun();
		// Screen 0 is the shrine's prompt, 1 comes after the offering and a second bump, and 2
		// comes after Restart life.
		string[] _s = runScreens(_game, _to_shrine, _walk, new[] { _bump.key, "wait 30", "screen",
			"click Offer 5 copper", "wait 150", _bump.key, "wait 30", "Escape", "wait 10", "screen", "click OK", "wait 30",
			"O", "wait 20", "click Restart life", "wait 20", "click Yes", "wait 400", "S", "wait 300", "screen" });
		Assert.Contains("Make an offering to the shrine?", _s[0]);
		Assert.Contains("The shrine was used this year.", _s[1]);
		Assert.Contains("[shrine_forest:activate_idle]", _s[1]);
		Assert.Contains("A new ranger comes to town.", _s[2]);
		Assert.DoesNotContain("The shrine brought you back.", _s[2]);
		// Restarting life leaves the save's shrine_year at -1, meaning no checkpoint.
		Assert.Equal(-1, save(_game.home).GetProperty("shrine_year").GetInt32());
	}

	// the keys that grab _thrown from a cell touching none of _targets, carry it and aim it to land against them
	static string[] throwAgainst(List<(string type, int x, int y)> _objects, (string type, int x, int y) _hero, (string type, int x, int y) _thrown, List<(string type, int x, int y)> _targets) {
		// Each direction gives a grab cell on the thrown object's far side; a grab cell touching a
		// target is skipped.
		foreach (var _step in STEPS) {
			(int x, int y) _grab_at = (_thrown.x - _step.dx, _thrown.y - _step.dy);
			if (_targets.Any(_a => System.Math.Abs(_a.x - _grab_at.x) + System.Math.Abs(_a.y - _grab_at.y) == 1)) continue;
			try {
				string[] _to = walk(_objects, (_hero.x, _hero.y), (0, 0), _c => _c == _grab_at);
				// The thrown object is dropped from the obstacles while it is carried one step
				// ahead. The walk stops where a target lies two steps on, which puts the carried
				// object right next to it.
				string[] _carry = walk(_objects.Where(_o => _o != _thrown).ToList(), _grab_at, (_step.dx, _step.dy), _c => _targets.Any(_a => _a.x == _c.x + 2 * _step.dx && _a.y == _c.y + 2 * _step.dy), (_thrown.x, _thrown.y));
				// Only the grab Space is included; the caller adds the Space that throws.
				return cat(_to, new[] { "Space", "wait 15" }, _carry);
			} catch (System.Exception) {}
		}
		// When no direction allows both walks, the caller gets null.
		return null;
	}

	[Fact]
	public void threeApplesLandingTogetherMakeAPie() {
		string[] _setup = cat(StartTests.BOOT_TO_TUTORIAL, SKIP_TUTORIAL, cheat(10, "Load custom room >>", "honey_trainer"), new[] { "wait 190" }, S6,
			new[] { "wait 30", "B", "wait 60", "click Back", "wait 60", "click Close", "wait 60" }, cheat(10, "Add object to current board >>", "apple"), new[] { "wait 20" });
		var _objects = objects(runScreens(new GameRun(), _setup, new[] { "screen" })[0]);
		var _hero = _objects.First(_o => _o.type == "hero");
		var _apples = _objects.Where(_o => _o.type == "apple").ToList();
		// The pair is the apples that each touch exactly one other apple. For example, apples at
		// (4,5), (5,5) and (8,3) make (4,5) and (5,5) the pair and (8,3) the third.
		var _two = _apples.Where(_a => _apples.Count(_b => System.Math.Abs(_a.x - _b.x) + System.Math.Abs(_a.y - _b.y) == 1) == 1).ToList();
		var _third = _apples.First(_a => !_two.Contains(_a));
		string[] _s = runScreens(new GameRun(), _setup, throwAgainst(_objects, _hero, _third, _two), new[] { "screen", "Space", "wait 90", "screen" });
		// Splitting on "[apple:" gives one more piece than there are apples, so three apples give
		// four pieces.
		Assert.Equal(3, board(_s[0]).Split("[apple:").Length - 1);
		Assert.DoesNotContain("[apple:", board(_s[1]));
		Assert.Contains("[big_food:idle1]", board(_s[1]));
	}

	[Fact]
	public void aCoinLandingNextToTwoApplesMakesAPieEntersTheBookAndTeleportsToAnotherRoom() {
		string[] _setup = cat(StartTests.BOOT_TO_TUTORIAL, SKIP_TUTORIAL, cheat(10, "Load custom room >>", "honey_trainer"), new[] { "wait 190" }, S6,
			new[] { "wait 30", "B", "wait 60", "click Back", "wait 60", "click Close", "wait 60" }, cheat(10, "Add object to current board >>", "NEXT PAGE ->", "coin"), new[] { "wait 20" });
		var _objects = objects(runScreens(new GameRun(), _setup, new[] { "screen" })[0]);
		var _hero = _objects.First(_o => _o.type == "hero");
		var _coin = _objects.First(_o => _o.type == "coin");
		var _apples = _objects.Where(_o => _o.type == "apple").ToList();
		GameRun _game = new GameRun();
		// The coin is thrown against both apples; its landing should turn the apples into a pie
		// and move the coin away.
		string[] _s = runScreens(_game, _setup, throwAgainst(_objects, _hero, _coin, _apples), new[] { "Space", "wait 90", "screen" });
		Assert.DoesNotContain("[apple:", board(_s[0]));
		Assert.DoesNotContain("[coin:", board(_s[0]));
		Assert.Contains("[big_food:idle1]", board(_s[0]));
		JsonElement _save = save(_game.home);
		// The pie's recipe, big_food2, must now be listed in the save's book of secrets.
		Assert.Contains("big_food2", _save.GetProperty("book_of_secrets").GetProperty("recipes").EnumerateArray().Select(_r => _r.GetString()));
		JsonElement _game_state = _save.GetProperty("game");
		// The room key is "x_y", which matches the names of the world's rooms.
		string _here = _game_state.GetProperty("room_x").GetInt32() + "_" + _game_state.GetProperty("room_y").GetInt32();
		var _coin_rooms = _game_state.GetProperty("world").GetProperty("rooms").EnumerateObject().Where(_r => _r.Value.GetProperty("objects").EnumerateArray().Any(_o => _o.GetProperty("type").GetString() == "coin")).Select(_r => _r.Name).ToList();
		// Exactly one room must hold a coin, and it must not be the hero's room, which shows the
		// coin was sent elsewhere.
		Assert.Single(_coin_rooms);
		Assert.NotEqual(_here, _coin_rooms[0]);
	}
}
