using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

public class RoomTests {

	static readonly string[] LOAD_DOCTOR_HUT = { "C", "wait 5", "click Load custom room >>", "wait 5", "click doctor_hut", "wait 100" };
	static readonly string[] LOAD_FOREST_HOME = LOAD_DOCTOR_HUT.Select(_c => _c.Replace("doctor_hut", "forest_home")).ToArray();
	// the cheat menu's "Add object", clicking the web on whichever page shows it
	static readonly string[] ADD_WEB = new[] { "C", "wait 5", "click Add object to current board >>", "wait 5" }.Concat(Enumerable.Repeat(new[] { "click web", "wait 10", "click NEXT PAGE ->", "wait 5" }, 8).SelectMany(_c => _c)).ToArray();

	static string[] addObject(string _type, int _page) {
		return new[] { "C", "wait 5", "click Add object to current board >>", "wait 5" }
			.Concat(Enumerable.Repeat(new[] { "click NEXT PAGE ->", "wait 5" }, _page - 1).SelectMany(_c => _c))
			.Concat(new[] { "click " + _type, "wait 10" }).ToArray();
	}

	static string[] addAnywhere(string _type) {
		return ADD_WEB.Select(_c => _c.Replace("click web", "click " + _type)).ToArray();
	}

	static string[] keys(string _key, int _times, int _wait = 12) {
		return Enumerable.Repeat(new[] { _key, "wait " + _wait }, _times).SelectMany(_c => _c).ToArray();
	}

	static string[] screens(GameRun _game, params string[][] _parts) {
		string _out = _game.run(StartTests.BOOT_TO_TUTORIAL.Concat(LOAD_DOCTOR_HUT).Concat(_parts.SelectMany(_p => _p)).Concat(new[] { "quit" }).ToArray());
		Assert.DoesNotContain("Exception:", _out);
		return _out.Split("screen:").Skip(1).ToArray();
	}

	static int energy(string _screen) {
		return int.Parse(Regex.Match(_screen, "Energy Text\\s+Text \"(\\d+)\"").Groups[1].Value);
	}

	// from the doctor's hut up into the next room, along its top row
	static string[] walkIntoTheRoomAbove() {
		return keys("RightArrow", 10).Concat(keys("UpArrow", 8))
			.Concat(Enumerable.Repeat(new[] { "LeftArrow", "wait 12", "UpArrow", "wait 40", "screen" }, 8).SelectMany(_c => _c)).ToArray();
	}

	static string section(string _screen, string _name) {
		int _at = _screen.IndexOf("\n    " + _name + "\n");
		return _at < 0 ? "" : Regex.Split(_screen.Substring(_at + _name.Length + 6), "\n    (?=\\S)")[0];
	}

	static string counters(string _screen) {
		return string.Join(",", Regex.Matches(section(_screen, "layer_adjancencies"), "Text \"(\\d+)\"").Select(_m => _m.Groups[1].Value));
	}

	// the board's objects by cell (as ForestTests reads them)
	static List<(string name, (int x, int y) cell)> objects(string _screen) {
		return Regex.Matches(section(_screen, "board"), @"frame \[(\w+)(?::\w+)?\] at ([-\d.]+),([-\d.]+)").Where(_m => !Regex.IsMatch(_m.Groups[1].Value, "_shadow|flame|hair|kid_alert|^doorway"))
			.Select(_m => (_m.Groups[1].Value, ((int)Math.Round((num(_m.Groups[2].Value) - 0.98) / 1.35), (int)Math.Round(1 - num(_m.Groups[3].Value) / 1.35)))).ToList();
	}

	static float num(string _s) {
		return float.Parse(_s, System.Globalization.CultureInfo.InvariantCulture);
	}

	// the order in which a patch grows from its youngest cell
	static readonly (int x, int y)[] SIDES = { (-1, 0), (1, 0), (0, -1), (0, 1) };
	static readonly string[] ARROWS = { "LeftArrow", "RightArrow", "UpArrow", "DownArrow" };

	[Fact]
	public void groupsAreCountedPatchesTurnShyAndGrowAndKeyDoorsWait() {
		string _above = screens(new GameRun(), walkIntoTheRoomAbove()).First(_x => !_x.Contains("[doctor:"));
		Assert.Matches(@"\[door_\w+:close\]", section(_above, "board"));
		Assert.Contains("Door Keys Layer", _above);
		// a web added (at random) in the mayor's clearing while the hero steps to and fro: each try waits a little longer first, until one
		// web has room to grow 3 cells touching nothing (counted, growing) and one touches the room's edge or an object (shy, not counted)
		bool _counted = false, _shy = false;
		for (int _w = 1; !(_counted && _shy); _w += 6) {
			Assert.True(_w < 300, "no web landed apart or touching");
			string[] _s = screens(new GameRun(), LOAD_FOREST_HOME, new[] { "wait " + _w }, ADD_WEB, new[] { "screen" }, Enumerable.Repeat(new[] { "RightArrow", "wait 20", "screen", "LeftArrow", "wait 20", "screen" }, 4).SelectMany(_c => _c).ToArray());
			var _look = objects(_s[0]);
			var _hero = _look.First(_o => _o.name == "hero").cell;
			var _web = _look.First(_o => _o.name == "web").cell;
			var _steps = new[] { _hero, (_hero.x + 1, _hero.y) };
			var _things = _look.Where(_o => _o.name != "web" && _o.name != "hero").Select(_o => _o.cell).ToHashSet();
			Func<(int x, int y), bool> _free = _c => _c.x >= 3 && _c.x <= 10 && _c.y >= 3 && _c.y <= 8 && !_things.Contains(_c);
			var _patch = new List<(int x, int y)> { _web };
			for (int _i = 0; _i < 2; _i++) _patch.AddRange(SIDES.Select(_d => (_patch.Last().x + _d.x, _patch.Last().y + _d.y)).Where(_c => _free(_c) && !_steps.Contains(_c) && !_patch.Contains(_c)).Take(1));
			Func<int, bool, bool> _touching = (_n, _hero_too) => _patch.Take(_n).Any(_p => SIDES.Select(_d => (_p.x + _d.x, _p.y + _d.y))
				.Any(_c => !_patch.Take(_n).Contains(_c) && (!_free(_c) || _hero_too && _steps.Contains(_c))));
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
		int _d = Enumerable.Range(0, 4).First(_i => Enumerable.Range(1, 3).Select(_n => (_hero.x + SIDES[_i].x * _n, _hero.y + SIDES[_i].y * _n))
			.All(_c => _c.Item1 >= 3 && _c.Item1 <= 10 && _c.Item2 >= 3 && _c.Item2 <= 8 && !_look.Any(_o => _o.cell == _c)));
		string[] _s = screens(new GameRun(), keys(ARROWS[_d], 2), new[] { "screen" }, addObject("fire", 2),
			new[] { ARROWS[_d], "wait 12", ARROWS[_d ^ 1], "wait 12", ARROWS[_d], "wait 12", "screen" }, addObject("fire", 2), new[] { ARROWS[_d ^ 1], "wait 22", "screen" });
		Assert.Equal(98, energy(_s[0]));
		Assert.Equal(97, energy(_s[1]));
		Assert.DoesNotContain("[butterfly:", _s[1]);
		Assert.Contains("[butterfly:", _s[2]);
	}

	[Fact]
	public void theGhostChildAppearsOnceAndItIsSaved() {
		string[] _walk = walkIntoTheRoomAbove();
		int _in = Array.FindIndex(screens(new GameRun(), _walk), _x => !_x.Contains("[doctor:"));
		GameRun _game = new GameRun();
		string[] _s = screens(_game, _walk.Take(36 + 5 * (_in + 1)).ToArray(), new[] { "wait 60", "screen", "wait 300", "screen" });
		Assert.DoesNotContain(_s.Take(_in), _x => _x.Contains("[ghostchild:"));
		Assert.Contains("[ghostchild:", _s[_in]);
		Assert.Contains("Hello?", _s[_in + 1]);
		Assert.DoesNotContain("[ghostchild:", _s[_in + 2]);
		Assert.Contains("initial", File.ReadAllText(Path.Combine(_game.home, ".roadnottaken", "playerprefs.json")));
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
		Assert.Matches("ghost_child_was_shown[^}]*doll", File.ReadAllText(Path.Combine(_game.home, ".roadnottaken", "playerprefs.json")));
	}

	[Fact]
	public void aTreeInTheMayorsClearingLivesOnIntoTheNextYearAndShowsItsAge() {
		string[] _skip = { "C", "wait 10", "click Skip tutorial / Back to town", "wait 150" };
		string[] _s6 = keys("S", 6, 15);
		string[] _year_1 = keys("UpArrow", 2, 10).Concat(keys("RightArrow", 18, 10)).Concat(new[] { "wait 60" }).Concat(keys("RightArrow", 7, 10)).Concat(keys("UpArrow", 2, 10))
			.Concat(new[] { "wait 20", "RightArrow", "wait 30", "click Yes", "wait 400" }).Concat(_s6).Concat(new[] { "O", "wait 20", "click Teleport to the mayor", "wait 150" }).Concat(_s6).ToArray();
		string[] _year_ends = new[] { "UpArrow", "wait 30", "click Yes", "wait 60" }.Concat(_s6).Concat(new[] { "wait 300", "Space", "wait 120" }).Concat(keys("S", 8, 30)).Concat(new[] { "wait 100" }).ToArray();
		string[] _year_2 = keys("DownArrow", 2, 10).Concat(keys("RightArrow", 3, 10)).Concat(keys("UpArrow", 4, 10)).Concat(new[] { "RightArrow", "wait 30", "click Yes", "wait 60", "screen" }).ToArray();
		GameRun _game = new GameRun();
		string _out = _game.run(StartTests.BOOT_TO_TUTORIAL.Concat(_skip).Concat(_year_1).Concat(addAnywhere("tree_2")).Concat(new[] { "screen" }).Concat(_year_ends).Concat(_year_2).Concat(new[] { "quit" }).ToArray());
		Assert.DoesNotContain("Exception:", _out);
		string[] _s = _out.Split("screen:").Skip(1).ToArray();
		Assert.Contains("[mayor:", _s[0]);
		Assert.Contains("[tree_2]", _s[0]);
		Assert.Contains("[mayor:", _s[1]);
		Assert.Contains("[tree_2]", _s[1]);
		Assert.Contains("This tree is 1 year old.", _s[1]);
	}

	[Fact]
	public void aCustomRoomShowsItsHintAndABumpShowsTheObjectsHint() {
		string[] _s = screens(new GameRun(), new[] { "screen" }, keys("RightArrow", 10), new[] { "screen" });
		Assert.Contains("A doctor lives in this clearing.", _s[0]);
		Assert.Contains("It does not move.", _s[1]);
	}
}
