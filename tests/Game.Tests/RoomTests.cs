/*
 * Checks room behaviour through scripted runs that start in the custom doctor_hut room: doors
 * waiting for keys, webs that are counted or turn shy, weather and energy, the ghost child, a tree
 * surviving a year, and hints. The local screens helper prefixes every run with BOOT_TO_TUTORIAL
 * and LOAD_DOCTOR_HUT, so the scripts built here assume that starting room; the tree test calls
 * runScreens itself. Dumps are cut into named sections by section and parsed into objects by cell.
 * The web and weather tests derive routes and expectations from a first dump before asserting on
 * later ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;
using static Commands;

public class RoomTests {

	static readonly string[] LOAD_DOCTOR_HUT = { "C", "wait 5", "click Load custom room >>", "wait 5", "click doctor_hut", "wait 100" };
	/// <summary>
	/// Reuses the same menu path with the room name swapped, so it loads forest_home.
	/// </summary>
	static readonly string[] LOAD_FOREST_HOME = LOAD_DOCTOR_HUT.Select(_c => _c.Replace("doctor_hut", "forest_home")).ToArray();
	// the cheat menu's "Add object", clicking the web on whichever page shows it
	static readonly string[] ADD_WEB = addAnywhere("web");

	static string[] addObject(string _type, int _page) {
		// Clicks NEXT PAGE _page - 1 times before clicking the type. For _page 1 no page is
		// turned.
		return cat(cheat(5, "Add object to current board >>"), repeat(_page - 1, "click NEXT PAGE ->", "wait 5"), new[] { "click " + _type, "wait 10" });
	}

	static string[] addAnywhere(string _type) {
		return cat(cheat(5, "Add object to current board >>"), onEveryPage(_type, 8, 10, 5));
	}

	static string[] screens(GameRun _game, params string[][] _parts) {
		return runScreens(_game, new[] { StartTests.BOOT_TO_TUTORIAL, LOAD_DOCTOR_HUT }.Concat(_parts).ToArray());
	}

	static int energy(string _screen) {
		// If no energy text is in the dump, the group is empty and int.Parse throws
		// FormatException.
		return int.Parse(Regex.Match(_screen, "Energy Text\\s+Text \"(\\d+)\"").Groups[1].Value);
	}

	// from the doctor's hut up into the next room, along its top row
	static string[] walkIntoTheRoomAbove() {
		// Ten steps right and eight up at 12 frames each, then eight rounds of left plus up with a
		// dump after each. Tests find the room above as the first of these dumps without the
		// doctor.
		return keys("RightArrow", 10, 12).Concat(keys("UpArrow", 8, 12))
			.Concat(Enumerable.Repeat(new[] { "LeftArrow", "wait 12", "UpArrow", "wait 40", "screen" }, 8).SelectMany(_c => _c)).ToArray();
	}

	static string section(string _screen, string _name) {
		// A header is a newline, four spaces, the name and a newline, so the body starts at _at +
		// name length + 6. It ends at the next line indented exactly four spaces before a
		// non-space. A missing section yields an empty string.
		int _at = _screen.IndexOf("\n    " + _name + "\n");
		return _at < 0 ? "" : Regex.Split(_screen.Substring(_at + _name.Length + 6), "\n    (?=\\S)")[0];
	}

	static string counters(string _screen) {
		// Joins every quoted number in layer_adjancencies. An empty string means no counter is
		// shown.
		return string.Join(",", Regex.Matches(section(_screen, "layer_adjancencies"), "Text \"(\\d+)\"").Select(_m => _m.Groups[1].Value));
	}

	// the board's objects by cell
	static List<(string name, (int x, int y) cell, string label)> objects(string _screen) {
		// ^doorway excludes only names that start with doorway.
		return objectsIn(section(_screen, "board"), "_shadow|flame|hair|kid_alert|^doorway");
	}

	// the order in which a patch grows from its youngest cell
	static readonly (int x, int y)[] SIDES = { (-1, 0), (1, 0), (0, -1), (0, 1) };
	/// <summary>
	/// ARROWS[i] moves along SIDES[i], and each pair is ordered so that i ^ 1 is the opposite: 0
	/// and 1 are left and right, 2 and 3 are up and down.
	/// </summary>
	static readonly string[] ARROWS = { "LeftArrow", "RightArrow", "UpArrow", "DownArrow" };

	[Fact]
	public void groupsAreCountedPatchesTurnShyAndGrowAndKeyDoorsWait() {
		// Force doors open is cheated only after reaching the room above. Its dump there shows
		// closed doors and a key layer, while the final dump shows them opening.
		string[] _walk = screens(new GameRun(), walkIntoTheRoomAbove(), cheat(5, "Force doors open"), new[] { "screen" });
		string _above = _walk.First(_x => !_x.Contains("[doctor:"));
		Assert.Matches(@"\[door_\w+:close\]", section(_above, "board"));
		Assert.Contains("Door Keys Layer", _above);
		Assert.Matches(@"\[door_\w+:opening\]", _walk.Last());
		// a web added (at random) in the mayor's clearing while the hero steps to and fro: each try waits a little longer first, until one
		// web has room to grow 3 cells touching nothing (counted, growing) and one touches the room's edge or an object (shy, not counted)
		bool _counted = false, _shy = false;
		// _w grows by 6 per try to shift where the web lands. At most 50 tries run (1 to 295),
		// because 301 fails the assert.
		for (int _w = 1; !(_counted && _shy); _w += 6) {
			Assert.True(_w < 300, "no web landed apart or touching");
			// _s[0] is taken right after the web is added. Eight more dumps follow while the hero
			// steps right and left four times.
			string[] _s = screens(new GameRun(), LOAD_FOREST_HOME, new[] { "wait " + _w }, ADD_WEB, new[] { "screen" }, Enumerable.Repeat(new[] { "RightArrow", "wait 20", "screen", "LeftArrow", "wait 20", "screen" }, 4).SelectMany(_c => _c).ToArray());
			var _look = objects(_s[0]);
			var _hero = _look.First(_o => _o.name == "hero").cell;
			var _web = _look.First(_o => _o.name == "web").cell;
			// _steps are the two cells the hero alternates between. A predicted patch may not grow
			// into them.
			var _steps = new[] { _hero, (_hero.x + 1, _hero.y) };
			var _things = _look.Where(_o => _o.name != "web" && _o.name != "hero").Select(_o => _o.cell).ToHashSet();
			Func<(int x, int y), bool> _free = _c => _c.x >= 3 && _c.x <= 10 && _c.y >= 3 && _c.y <= 8 && !_things.Contains(_c);
			var _patch = new List<(int x, int y)> { _web };
			// Predicts growth twice: each time it takes the first free, new, non-step neighbour of
			// the youngest cell, in SIDES order. Fewer than 3 cells means the growth was blocked.
			for (int _i = 0; _i < 2; _i++) _patch.AddRange(SIDES.Select(_d => (_patch.Last().x + _d.x, _patch.Last().y + _d.y)).Where(_c => _free(_c) && !_steps.Contains(_c) && !_patch.Contains(_c)).Take(1));
			// _touching is true if any of the first _n patch cells has a neighbour outside the
			// patch that is out of bounds or holds an object. When _hero_too is set, one of the
			// hero's step cells also counts.
			Func<int, bool, bool> _touching = (_n, _hero_too) => _patch.Take(_n).Any(_p => SIDES.Select(_d => (_p.x + _d.x, _p.y + _d.y))
				.Any(_c => !_patch.Take(_n).Contains(_c) && (!_free(_c) || _hero_too && _steps.Contains(_c))));
			// A 3-cell patch touching nothing must show counters going from none to 2 to 3, and
			// never a shy web.
			if (!_counted && _patch.Count == 3 && !_touching(3, true)) {
				Assert.Equal(new[] { "", "2", "3" }, _s.Select(counters).Distinct());
				Assert.DoesNotContain(_s, _x => _x.Contains("[web_shy:"));
				_counted = true;
			} else if (!_shy && !_steps.Contains(_web) && _touching(1, false)) {
				Assert.All(_s.Skip(1), _x => Assert.Contains("[web_shy:", _x));
				Assert.All(_s, _x => Assert.Empty(counters(_x)));
				_shy = true;
			}
		}
	}

	[Fact]
	public void aWeatherImproverMakesStepsCheaperAndPeacefulWeatherBringsButterflies() {
		// the steps go along three free cells in a line from where the hero starts
		var _look = objects(screens(new GameRun(), new[] { "screen" })[0]);
		var _hero = _look.First(_o => _o.name == "hero").cell;
		// Picks the first direction, in SIDES order, whose next three cells are in bounds and
		// empty. First throws if there is none.
		int _d = Enumerable.Range(0, 4).First(_i => Enumerable.Range(1, 3).Select(_n => (_hero.x + SIDES[_i].x * _n, _hero.y + SIDES[_i].y * _n))
			.All(_c => _c.Item1 >= 3 && _c.Item1 <= 10 && _c.Item2 >= 3 && _c.Item2 <= 8 && !_look.Any(_o => _o.cell == _c)));
		// Two steps along _d, then a fire; a step forward, back and forward; then a second fire
		// and one step back.
		string[] _s = screens(new GameRun(), keys(ARROWS[_d], 2, 12), new[] { "screen" }, addObject("fire", 2),
			new[] { ARROWS[_d], "wait 12", ARROWS[_d ^ 1], "wait 12", ARROWS[_d], "wait 12", "screen" }, addObject("fire", 2), new[] { ARROWS[_d ^ 1], "wait 22", "screen" });
		// Energy is 98 after two steps. After the fire and three more steps only one more point is
		// gone (97).
		Assert.Equal(98, energy(_s[0]));
		Assert.Matches(@"\[fx_weather_snow_2:[\s\S]*\[fx_snowflake_", _s[0]);
		Assert.Contains("[harm:", _s[0]);
		Assert.Contains("[fx_vignette_snow]", _s[0]);
		Assert.Equal(97, energy(_s[1]));
		// Butterflies appear only in the last dump, after the second fire.
		Assert.DoesNotContain("[butterfly:", _s[1]);
		Assert.Contains("[butterfly:", _s[2]);
	}

	[Fact]
	public void theGhostChildAppearsOnceAndItIsSaved() {
		string[] _walk = walkIntoTheRoomAbove();
		// A scout run finds _in, the index of the first dump taken in the room above.
		int _in = Array.FindIndex(screens(new GameRun(), _walk), _x => !_x.Contains("[doctor:"));
		GameRun _game = new GameRun();
		// Keeps the walk up to the round whose dump is _in: 36 commands come before the
		// five-command rounds. The dumps added after it are _in + 1 and _in + 2.
		string[] _s = screens(_game, _walk.Take(36 + 5 * (_in + 1)).ToArray(), new[] { "wait 60", "screen", "wait 300", "screen" });
		Assert.DoesNotContain(_s.Take(_in), _x => _x.Contains("[ghostchild:"));
		Assert.Contains("[ghostchild:", _s[_in]);
		Assert.Contains("Hello?", _s[_in + 1]);
		Assert.DoesNotContain("[ghostchild:", _s[_in + 2]);
		Assert.Contains("initial", prefs(_game.home));
	}

	[Fact]
	public void theGhostChildDropsTheDollItFindsInTheRoom() {
		string[] _walk = walkIntoTheRoomAbove();
		int _in = Array.FindIndex(screens(new GameRun(), _walk), _x => !_x.Contains("[doctor:"));
		GameRun _game = new GameRun();
		string[] _s = screens(_game, _walk.Take(36 + 5 * (_in + 1)).ToArray(), new[] { "wait 300" }, addAnywhere("doll"),
			Enumerable.Repeat(new[] { "DownArrow", "wait 60", "UpArrow" }.Concat(Enumerable.Repeat(new[] { "wait 40", "screen" }, 6).SelectMany(_c => _c)), 40).SelectMany(_c => _c).ToArray());
		int _walking = Array.FindIndex(_s, _x => _x.Contains("[ghostchild:doll_walk]"));
		Assert.True(_walking > _in, "the ghost child never came for the doll");
		Assert.Contains(_s.Skip(_walking), _x => _x.Contains("[ghostchild:doll_drop_idle]"));
		Assert.Matches("ghost_child_was_shown[^}]*doll", prefs(_game.home));
	}

	[Fact]
	public void aTreeInTheMayorsClearingLivesOnIntoTheNextYearAndShowsItsAge() {
		// _s[0] is the mayor's clearing with the added tree in the first year. _s[1] is taken 60
		// frames into the second year.
		string[] _s = runScreens(new GameRun(), StartTests.BOOT_TO_TUTORIAL, skipTutorial(10, 150), TO_FIRST_YEAR, TELEPORT_LESSON, addAnywhere("tree_2"), new[] { "screen" },
			END_FIRST_YEAR, TO_SECOND_YEAR, new[] { "wait 60", "screen" });
		Assert.Contains("[mayor:", _s[0]);
		Assert.Contains("[tree_2]", _s[0]);
		Assert.Contains("[mayor:", _s[1]);
		Assert.Contains("[tree_2]", _s[1]);
		Assert.Contains("This tree is 1 year old.", _s[1]);
	}

	[Fact]
	public void aCustomRoomShowsItsHintAndABumpShowsTheObjectsHint() {
		// After ten steps right the hero bumps an object, and the second dump shows that object's
		// hint.
		string[] _s = screens(new GameRun(), new[] { "screen" }, keys("RightArrow", 10, 12), new[] { "screen" });
		Assert.Contains("A doctor lives in this clearing.", _s[0]);
		Assert.Contains("It does not move.", _s[1]);
	}
}
