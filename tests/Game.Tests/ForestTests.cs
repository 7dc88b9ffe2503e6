/*
 * Drives the game through GameRun on command lists that begin with TO_FOREST and end with a
 * `screen` dump, then reads the dumps as text. objects() and doors() turn a dump into named
 * objects and door cells on a grid whose inside spans x 3..10 and y 3..8, with doors on columns 2
 * and 11 or rows 2 and 9. walk(), besides() and landing() plan moves on that grid, and the planned
 * keys are appended to the same prefix for a later run, so a plan holds only if that prefix
 * rebuilds the same room. Planning failures throw a message starting with "no way", which tests
 * catch to try another side or door.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;
using static Commands;

// A forest year, reached as a new user does: tutorial skipped, the town's petitioner_1, the mayor's teleport lesson.
// Objects are placed at random, so each test first looks at the room, then walks there in a second run of the same start.
public class ForestTests {

	/// <summary>
	/// Built once at class load; every run here except the needy-kid test begins with it, so each
	/// test's own commands start where it leaves off.
	/// </summary>
	static readonly string[] TO_FOREST = TO_TOWN.Concat(keys("U2 R18 w30 R7 U2 w30 R1 w30")).Concat(new[] { "click Yes", "wait 300", "S", "wait 30", "O", "wait 30", "click Teleport to the mayor", "wait 150", "S", "wait 60" }).ToArray();

	// "U2 R3 w30 S" -> key presses with the frames a step takes
	static string[] keys(string _moves) {
		// Tokens are split on single spaces and read by their first character: w gives a wait of
		// the rest, a lone S gives Space plus 30 frames, and any other letter picks the first
		// ARROWS key starting with it, so "R18" passes that key, 18 and 10 to Commands.keys.
		// Tokens must be non-empty, as _m[0] is read.
		List<string> _out = new List<string>();
		foreach (string _m in _moves.Split(' ')) {
			if (_m[0] == 'w') { _out.Add("wait " + _m.Substring(1)); continue; }
			if (_m == "S") { _out.AddRange(new[] { "Space", "wait 30" }); continue; }
			// First throws when no ARROWS key starts with the letter, and the letter's case must
			// match.
			_out.AddRange(Commands.keys(ARROWS.Keys.First(k => k[0] == _m[0]), int.Parse(_m.Substring(1)), 10));
		}
		return _out.ToArray();
	}

	// the cheat menu's "Add object": the type is clicked on whichever page shows it
	static string[] addObject(string _type) {
		// Called with the same type in a scouting run and in each replay, so the object is added
		// at the same point of every command list.
		return cat(cheat(10, "Add object to current board >>"), onEveryPage(_type, 8, 10, 10), new[] { "wait 20" });
	}

	static string play(params string[][] _parts) {
		// Each call makes a new GameRun, hence a fresh HOME, and always appends screen and quit,
		// so a split on "screen:" puts the test's own last dump at [^2] and play's dump last.
		return new GameRun().run(TO_FOREST.Concat(_parts.SelectMany(x => x)).Concat(new[] { "screen", "quit" }).ToArray());
	}

	// the board's objects on a screen: name, cell, animation label
	static List<(string name, (int x, int y) cell, string label)> objects(string _screen) {
		// Only text after the last board header counts, cut at the first line with exactly four
		// spaces and then a non-space, the next section at the board's indent; objectsIn gets that
		// block with a pattern naming shadows, flames, hair, butterflies, the kid alert, doorways
		// and borders.
		return objectsIn(Regex.Split(_screen.Split("\n    board\n").Last(), "\n    (?=\\S)")[0], "_shadow$|flame|hair|butterfly|kid_alert|^doorway|^border");
	}

	static (int x, int y) at(string _screen, string _name) {
		// Only the first object of that name counts; First throws if the name is absent, failing
		// the test.
		return objects(_screen).First(o => o.name == _name).cell;
	}

	// the door cells: the floor reaching the room's border
	static List<(int, int)> doors(string _screen) {
		// Floor frames are printed before the board header, so only that first part is searched.
		string _floor = _screen.Split("\n    board\n")[0];
		// A frame maps to a cell by x = round((x - 0.3) / 1.35) and y = round(2 - y / 1.35), so a
		// floor frame at 15.15,-4.05 is cell (11, 5); only cells on column 2 or 11 or row 2 or 9
		// are kept.
		return Regex.Matches(_floor, @"frame \[forest_floor\S*\] at ([-\d.]+),([-\d.]+)").Cast<Match>()
			.Select(m => ((int)Math.Round((num(m.Groups[1].Value) - 0.3) / 1.35), (int)Math.Round(2 - num(m.Groups[2].Value) / 1.35)))
			.Where(c => c.Item1 == 2 || c.Item1 == 11 || c.Item2 == 2 || c.Item2 == 9).ToList();
	}

	// the keys of a shortest walk to a cell meeting _goal; a carried object at _carried (from the hero) must fit too
	static string[] walk(string _screen, Func<(int x, int y), bool> _goal, (int x, int y) _carried = default, (int x, int y)? _from = null) {
		// _from lets a plan start where an earlier plan ends instead of at the hero's cell on this
		// screen.
		var _objs = objects(_screen);
		(int x, int y) _hero = _from ?? _objs.First(o => o.name == "hero").cell;
		var _doors = doors(_screen);
		// The carried object's cell is left out of taken so it never blocks itself; with the
		// default (0,0) offset that cell is the hero's own.
		var _taken = _objs.Where(o => o.name != "hero" && o.cell != (_hero.x + _carried.x, _hero.y + _carried.y)).Select(o => o.cell).ToHashSet();
		Func<(int x, int y), bool> _free = c => (c.x >= 3 && c.x <= 10 && c.y >= 3 && c.y <= 8 || _doors.Contains(c)) && !_taken.Contains(c);
		// A step needs both the hero's next cell and the cell at the carried offset from it free,
		// so a log at (1,0) needs two free cells side by side; with no carried object one cell is
		// checked twice.
		var _keys = walkKeys(_hero, _goal, (c, n) => _free(n) && _free((n.x + _carried.x, n.y + _carried.y)));
		// walkKeys gives null when no goal cell is reachable; the message keeps the screen for the
		// failure report.
		return paced(_keys ?? throw new Exception("no way on\n" + _screen), 10);
	}

	// next to _cell, with the cell across free too (for a step back) and nothing else around to grab
	static Func<(int x, int y), bool> besides(string _screen, (int x, int y) _cell) {
		// Only the hero is left out, so the hero's own cell counts as free for the step back.
		var _taken = objects(_screen).Where(o => o.name != "hero").Select(o => o.cell).ToHashSet();
		// A cell c qualifies when it touches _cell, the cell across (2c - _cell) is inside and
		// empty, and every other neighbour of c is empty: for _cell (5,5) and c (4,5), cells
		// (3,5), (4,4) and (4,6) must be free.
		return c => Math.Abs(c.x - _cell.x) + Math.Abs(c.y - _cell.y) == 1 && !_taken.Contains((2 * c.x - _cell.x, 2 * c.y - _cell.y))
			&& 2 * c.x - _cell.x >= 3 && 2 * c.x - _cell.x <= 10 && 2 * c.y - _cell.y >= 3 && 2 * c.y - _cell.y <= 8
			&& ARROWS.Values.All(d => (c.x + d.Item1, c.y + d.Item2) == _cell || !_taken.Contains((c.x + d.Item1, c.y + d.Item2)));
	}

	static string[] texts(string _screen) {
		// Every quoted Text value in screen order; a value holding a quote mark ends at it.
		return Regex.Matches(_screen, "Text \"([^\"]*)\"").Cast<Match>().Select(m => m.Groups[1].Value).ToArray();
	}

	// a grabbed object, next to the hero in the start room: the screen, the keys that reach it and where it is from the hero
	static (string screen, string[] reach, (int x, int y) carried) nextTo(string _type) {
		// First run: the object's cell is read and the walk to a besides() cell planned from that
		// screen.
		string _screen = lastScreen(play(addObject(_type)));
		var _cell = at(_screen, _type);
		string[] _reach = walk(_screen, besides(_screen, _cell));
		// Second run replays the plan to see where the hero really stopped: a log at (6,4) with
		// the hero at (6,5) gives carried (0,-1).
		var _hero = at(lastScreen(play(addObject(_type), _reach)), "hero");
		return (_screen, _reach, (_cell.x - _hero.x, _cell.y - _hero.y));
	}

	[Fact]
	public void aBumpShowsTheHintAndAStepCarryingCostsEnergy() {
		// The dump 3 frames after the extra UpArrow is the one checked for the bump; it sits at
		// [^2] because play ends with its own dump.
		string _out = play(keys("R4 U1"), new[] { "UpArrow", "wait 3", "screen", "wait 30" });
		Assert.Contains("[hero:bump]", _out.Split("screen:")[^2]);
		Assert.Contains("Walk into them to talk.", texts(lastScreen(_out)));
		Assert.Contains("100", texts(lastScreen(_out)));
		var _log = nextTo("log");
		// S grabs, then one arrow away from the log moves onto the cell besides() kept free,
		// carrying the log one step.
		string _after = lastScreen(play(addObject("log"), _log.reach, keys("S"), new[] { arrow((-_log.carried.x, -_log.carried.y)), "wait 20" }));
		Assert.Contains("99", texts(_after));
		Assert.DoesNotContain("Exception:", _out + _after);
	}

	[Fact]
	public void aGrabbedObjectIsThrownAwayFromTheHeroAndADropAfterAStepIsRefused() {
		var _log = nextTo("log");
		string _back = arrow((-_log.carried.x, -_log.carried.y));
		// Dump 0 follows the grab and an immediate D; dump 1 follows S, a step back, D and a
		// second step back; dump 2 is play's own, after a final S and 60 frames.
		string _out = play(addObject("log"), _log.reach, keys("S"), new[] { "D", "wait 20", "screen" }, keys("S"), new[] { _back, "wait 20", "D", "wait 20", _back, "wait 20", "screen" }, keys("S w60"));
		string[] _screens = _out.Split("screen:").Skip(1).ToArray();
		var _start = at(_screens[0], "hero");
		Assert.Equal((_start.x + _log.carried.x, _start.y + _log.carried.y), at(_screens[0], "log"));
		var _hero = at(_screens[1], "hero");
		// After two steps the log still sits at the carried offset, so the D between them left it
		// with the hero.
		Assert.Equal((_hero.x + _log.carried.x, _hero.y + _log.carried.y), at(_screens[1], "log"));
		var _landed = at(_screens[2], "log");
		// _thrown is the dot product of the landing offset with the carried direction, and the
		// next assert checks their cross product: carried (1,0), hero (5,5), log at (8,5) give dot
		// 3 and cross 0.
		int _thrown = (_landed.x - _hero.x) * _log.carried.x + (_landed.y - _hero.y) * _log.carried.y;
		Assert.True(_thrown > 1, "the log fell at " + _landed + ", the hero is at " + _hero);
		Assert.Equal(0, (_landed.x - _hero.x) * _log.carried.y - (_landed.y - _hero.y) * _log.carried.x);
		Assert.Contains("\"I must throw it.\"", _out);
		Assert.DoesNotContain("Exception:", _out);
	}

	/// <summary>
	/// Matched as a whole Text value, so the wording must stay equal to the game's.
	/// </summary>
	const string BOOK_TEACHING = "This is the book of secrets. It keeps what you find.";

	// from the start room through its nearest door into the next room (past the book's lesson if that room teaches it), and the way out
	static (string[] keys, (int x, int y) way) intoNextRoom(params string[][] _before) {
		// Three runs: one to plan a walk to a door, one to learn which door cell it reached, one
		// to see whether the next room shows the book's lesson.
		string _left = lastScreen(play(_before));
		var _doors = doors(_left);
		string[] _toDoor = walk(_left, c => _doors.Contains(c));
		// The door's side gives the way out: column 11 is (1,0), column 2 is (-1,0), row 9 is
		// (0,1), otherwise (0,-1), so door (2,6) gives (-1,0).
		var _door = at(lastScreen(play(_before.Append(_toDoor).ToArray())), "hero");
		(int, int) _way = _door.x == 11 ? (1, 0) : _door.x == 2 ? (-1, 0) : _door.y == 9 ? (0, 1) : (0, -1);
		string[] _keys = _before.SelectMany(x => x).Concat(_toDoor).Concat(new[] { arrow(_way), "wait 40" }).ToArray();
		bool _teaching = texts(lastScreen(play(_keys))).Contains(BOOK_TEACHING);
		// When the lesson shows, S and two B presses are appended; the keys already include
		// _before, so callers play them without it.
		return (_keys.Concat(_teaching ? new[] { "S", "wait 30", "B", "wait 30", "B", "wait 30" } : new string[0]).ToArray(), _way);
	}

	[Fact]
	public void goingThroughADoorChangesTheRoomAndComingBackFindsItAsLeft() {
		var _log = nextTo("log");
		// The log is grabbed and S pressed again before leaving, so the room is left changed.
		string[] _throw = addObject("log").Concat(_log.reach).Concat(keys("S S w60")).ToArray();
		var _next = intoNextRoom(_throw);
		// The dump in the next room, before the step back, is [^2] and must show no mayor.
		string _out = play(_next.keys, new[] { "screen", arrow((-_next.way.x, -_next.way.y)), "wait 40" });
		Assert.DoesNotContain(objects(_out.Split("screen:")[^2]), o => o.name == "mayor");
		var _back = objects(lastScreen(_out)).Where(o => o.name != "hero").Select(o => (o.name, o.cell));
		// Non-hero objects, by name and cell and sorted by name, must match a run that stops right
		// after the throw.
		Assert.Equal(objects(lastScreen(play(_throw))).Where(o => o.name != "hero").Select(o => (o.name, o.cell)).OrderBy(o => o.name), _back.OrderBy(o => o.name));
		Assert.Contains("[border_forest]", lastScreen(_out));
		Assert.DoesNotContain("Exception:", _out);
	}

	[Fact]
	public void aKidCarriedIntoTheStartRoomAndThrownCountsAsRescued() {
		var _next = intoNextRoom();
		string _room = lastScreen(play(_next.keys, addObject("kid")));
		var _kid = at(_room, "kid");
		var _back = (x: -_next.way.x, y: -_next.way.y);
		// Keeps only doors on the side facing home: _back (-1,0) keeps column 2, (0,1) keeps row
		// 9.
		var _doors = doors(_room).Where(c => (_back.x != 0 && c.Item1 == (_back.x < 0 ? 2 : 11)) || (_back.y != 0 && c.Item2 == (_back.y < 0 ? 2 : 9))).ToList();
		foreach (var _side in ARROWS.Values) {
			// The hero stands across the kid from _side, so the grabbed kid sits at offset _side.
			var _hero = (x: _kid.x - _side.Item1, y: _kid.y - _side.Item2);
			if (!besides(_room, _kid)(_hero)) continue;
			try {
				string[] _reach = walk(_room, c => c == _hero);
				// The walk home starts from the planned grab cell and checks each step for the kid
				// at _side too.
				string[] _home = walk(_room, c => _doors.Contains(c), _side, _hero);
				string[] _carry = _next.keys.Concat(addObject("kid")).Concat(_reach).Concat(keys("S")).Concat(_home).Concat(new[] { arrow(_back), "wait 40" }).ToArray();
				string _start = lastScreen(play(_carry));
				var _taken = objects(_start).Select(o => o.cell).ToHashSet();
				var _startDoors = doors(_start);
				// A hero cell c is a good aim when a throw along _side lands inside: scanning from
				// the cell just past the kid, at least one free inside cell must come first and
				// the stop must not be a door; with _side (1,0) and c (5,5), the scan starts at
				// (7,5).
				Func<(int x, int y), bool> _landsInside = c => {
					var _l = (x: c.x + 2 * _side.Item1, y: c.y + 2 * _side.Item2);
					while (_l.x is >= 3 and <= 10 && _l.y is >= 3 and <= 8 && !_taken.Contains(_l)) _l = (_l.x + _side.Item1, _l.y + _side.Item2);
					return _l != (c.x + 2 * _side.Item1, c.y + 2 * _side.Item2) && !_startDoors.Contains(_l);
				};
				string[] _aim = walk(_start, _landsInside, _side);
				// Space throws; the dump 60 frames later is [^2] and must show a score starting
				// with "1 / ".
				string _out = play(_carry, _aim, new[] { "Space", "wait 60", "screen", "wait 30" });
				Assert.Contains(texts(_out.Split("screen:")[^2]), t => t.StartsWith("1 / "));
				// the year already won, the kid thrown as the victory starts is one more home: the score cheers instead of winning again
				string _won = lastScreen(play(_carry, _aim, cheat(5, "Save 10 kids")));
				Assert.Contains("11 / 1", texts(_won));
				Assert.Contains("[ui_score:happy]", _won);
				Assert.DoesNotContain("Exception:", _out);
				// The first side that plans through ends the test; a "no way" from either walk
				// moves to the next side.
				return;
			} catch (Exception _e) when (_e.Message.StartsWith("no way")) {
			}
		}
		Assert.Fail("no side of the kid leads home:\n" + _room);
	}

	[Fact]
	public void aKidLeftInTheStartRoomWandersAsTheTurnsGo() {
		// The first dump follows the added kid; the repeated left and right presses pass turns
		// before the last dump, whose kid cell must differ.
		string _out = play(addObject("kid"), new[] { "screen" }, repeat(10, "LeftArrow", "wait 15", "RightArrow", "wait 15"));
		Assert.NotEqual(at(screens(_out)[0], "kid"), at(lastScreen(_out), "kid"));
		Assert.DoesNotContain("Exception:", _out);
	}

	// where an object thrown from _from in direction _d lands: before the first taken cell or the room's edge (null when it flies out)
	static (int x, int y)? landing(string _screen, (int x, int y) _from, (int x, int y) _d) {
		// Only the hero is ignored as an obstacle.
		var _taken = objects(_screen).Where(o => o.name != "hero").Select(o => o.cell).ToHashSet();
		var _l = _from;
		while (true) {
			var _n = (x: _l.x + _d.x, y: _l.y + _d.y);
			// A door ahead means the object leaves the room, hence null.
			if (doors(_screen).Contains(_n)) return null;
			// From (8,5) heading (1,0) the scan passes (9,5) and (10,5), then gives null if (11,5)
			// is a door, else (10,5); if the first cell ahead is blocked, _from itself returns.
			if (_n.x < 3 || _n.x > 10 || _n.y < 3 || _n.y > 8 || _taken.Contains(_n)) return _l;
			_l = _n;
		}
	}

	// a kid added in the next room (after the objects _with), grabbed from one side, carried to where _aim holds and thrown
	static string throwKidInNextRoom(Func<string, (int x, int y), (int x, int y), bool> _aim, params string[] _with) {
		var _next = intoNextRoom();
		// Objects in _with are added before the kid, so the kid is placed in a room already
		// holding them.
		string[] _setup = _next.keys.Concat(_with.SelectMany(addObject)).Concat(addObject("kid")).ToArray();
		string _room = lastScreen(play(_setup));
		var _kid = at(_room, "kid");
		foreach (var _d in ARROWS.Values) {
			var _side = (x: _d.Item1, y: _d.Item2);
			var _hero = (x: _kid.x - _side.x, y: _kid.y - _side.y);
			try {
				string[] _reach = walk(_room, c => c == _hero);
				// _aim gets the screen, the kid's cell when the hero stands on c, and the throw
				// direction.
				string[] _carry = walk(_room, c => _aim(_room, (c.x + _side.x, c.y + _side.y), _side), _side, _hero);
				// Dumps 10 and 20 frames after Space, then play's final dump 70 frames later.
				return play(_setup, _reach, keys("S"), _carry, new[] { "Space", "wait 10", "screen", "wait 10", "screen", "wait 70" });
			} catch (Exception _e) when (_e.Message.StartsWith("no way")) {
			}
		}
		// This message does not start with "no way", so callers' filters let it fail the test.
		throw new Exception("no throw found:\n" + _room);
	}

	[Fact]
	public void aKidThrownHomeFromTheNextRoomOrLandingNextToAParentCountsAsRescued() {
		var _next = intoNextRoom();
		var _back = (x: -_next.way.x, y: -_next.way.y);
		// Home: a throw toward the way back whose landing is a door, so the kid leaves the room.
		string _home = throwKidInNextRoom((s, k, d) => d == _back && landing(s, k, d) == null);
		Assert.Contains(texts(lastScreen(_home)), t => t.StartsWith("1 / "));
		Assert.Contains("[ui_score:win]", _home);
		// Parent: a throw whose landing cell is one step from a parent, the parent added first
		// through _with.
		string _parent = throwKidInNextRoom((s, k, d) => landing(s, k, d) is (int x, int y) l && objects(s).Any(o => o.name == "parent" && Math.Abs(o.cell.x - l.x) + Math.Abs(o.cell.y - l.y) == 1), "parent");
		Assert.Contains(texts(lastScreen(_parent)), t => t.StartsWith("1 / "));
		Assert.Contains("[parent:hug]", _parent);
		Assert.DoesNotContain("Exception:", _home + _parent);
	}

	[Fact]
	public void walkingOverFoodChangesEnergyAndOverAResourceFillsTheInventory() {
		foreach (string _type in new[] { "apple", "coin" }) {
			var _food = nextTo(_type);
			// One step onto the object's cell, then 90 frames before the final dump.
			string _out = play(addObject(_type), _food.reach, new[] { arrow(_food.carried), "wait 90" });
			Assert.DoesNotContain(objects(lastScreen(_out)), o => o.name == _type);
			// The apple shows as energy 105, five above the 100 seen at the start, the coin as an
			// inventory count x1.
			Assert.Contains(_type == "apple" ? "105" : "x1", texts(lastScreen(_out)));
		}
	}

	[Fact]
	public void allKidsHomeStartsTheVictorySceneAndSpaceSkipsIt() {
		// [^2] is the dump 120 frames after the cheat; the last one follows Space.
		string _out = play(new[] { "C", "wait 10", "click Save 10 kids", "wait 120", "screen", "Space", "wait 120" });
		Assert.Contains("All the children are home!", texts(_out.Split("screen:")[^2]));
		Assert.DoesNotContain("All the children are home!", texts(lastScreen(_out)));
		Assert.DoesNotContain("Exception:", _out);
	}

	[Fact]
	public void energyAtZeroBringsTheDeathSceneAndSkipGoesOn() {
		var _fire = nextTo("fire");
		// Twenty pairs of keys() tokens built from each arrow's first letter with a count of 1: a
		// step against the fire's offset, then a step along it.
		string _steps = string.Concat(Enumerable.Repeat(arrow((-_fire.carried.x, -_fire.carried.y))[0] + "1 " + arrow(_fire.carried)[0] + "1 ", 20)).Trim();
		// S grabs the fire before the 40 steps; after 300 frames the dump checked as the death
		// scene is taken, then S and a wait.
		string _out = play(addObject("fire"), _fire.reach, keys("S " + _steps + " w300"), new[] { "screen", "S", "wait 300" });
		string _death = _out.Split("screen:")[^2];
		Assert.Contains("Carried a fire.", texts(_death));
		Assert.Contains(texts(_death), t => t.StartsWith("Children rescued: 0 / 1"));
		Assert.DoesNotContain(objects(_death), o => o.name == "hero");
		Assert.Contains("Career reset to zero", _out);
		Assert.DoesNotContain("Exception:", _out);
	}

	// the saved world's rooms holding objects of _type: room key -> count
	static Dictionary<string, int> savedRooms(GameRun _game, string _type) {
		// save() reads this run's HOME; rooms is an object keyed by room name, each with an
		// objects array.
		var _rooms = save(_game.home).GetProperty("game").GetProperty("world").GetProperty("rooms");
		// Rooms without the type are dropped, so a missing key means zero.
		return _rooms.EnumerateObject().Select(r => (r.Name, r.Value.GetProperty("objects").EnumerateArray().Count(o => o.GetProperty("type").GetString() == _type))).Where(r => r.Item2 > 0).ToDictionary(r => r.Name, r => r.Item2);
	}

	[Fact]
	public void walkingOverASpiritSendsItToAnotherRoom() {
		// Two GameRun instances keep two HOMEs, so both saves can be read afterwards.
		GameRun _before = new GameRun();
		string _room = lastScreen(_before.run(TO_FOREST.Concat(addObject("spirit")).Concat(new[] { "screen", "quit" }).ToArray()));
		var _spirit = at(_room, "spirit");
		string[] _reach = walk(_room, c => Math.Abs(c.x - _spirit.x) + Math.Abs(c.y - _spirit.y) == 1);
		// Replays the arrow keys of the plan over ARROWS offsets, skipping waits, to find where
		// the walk ends; each press counts as one cell.
		var _end = _reach.Where(k => ARROWS.ContainsKey(k)).Aggregate(at(_room, "hero"), (c, k) => (c.x + ARROWS[k].Item1, c.y + ARROWS[k].Item2));
		GameRun _after = new GameRun();
		string _out = _after.run(TO_FOREST.Concat(addObject("spirit")).Concat(_reach).Concat(new[] { arrow((_spirit.x - _end.x, _spirit.y - _end.y)), "wait 60", "screen", "quit" }).ToArray());
		Assert.DoesNotContain(objects(lastScreen(_out)), o => o.name == "spirit");
		Assert.Equal(1, savedRooms(_before, "spirit")["0_0"]);
		Assert.DoesNotContain("0_0", savedRooms(_after, "spirit").Keys);
		// Gone from the screen and from 0_0 while the total is unchanged: the spirit moved to
		// another room.
		Assert.Equal(savedRooms(_before, "spirit").Values.Sum(), savedRooms(_after, "spirit").Values.Sum());
		Assert.DoesNotContain("Exception:", _out);
	}

	[Fact]
	public void aNeedyKidBesideTheHeroWhenHeLeavesFollowsHimIntoTheNextRoom() {
		string[] _setup = TO_DOCTOR_HUT.Append("wait 30").Concat(addObject("needy_kid")).ToArray();
		string _room = lastScreen(new GameRun().run(_setup.Concat(new[] { "screen", "quit" }).ToArray()));
		var _kid = at(_room, "needy_kid");
		// The kid's own cell is not taken, since it is the one carried.
		var _taken = objects(_room).Where(o => o.name != "needy_kid").Select(o => o.cell).ToHashSet();
		foreach (var _door in doors(_room)) {
			(int x, int y) _way = _door.Item1 == 11 ? (1, 0) : _door.Item1 == 2 ? (-1, 0) : _door.Item2 == 9 ? (0, 1) : (0, -1);
			// The inside cell next to the door: door (11,5) gives way (1,0) and _beside (10,5).
			var _beside = (x: _door.Item1 - _way.x, y: _door.Item2 - _way.y);
			foreach (var _d in ARROWS.Values) {
				// the kid, carried on the _d side, is thrown against a wall or an object and stays beside the door
				var _stop = (_beside.x + _d.Item1, _beside.y + _d.Item2);
				// _stop blocks when an object stands there or it lies outside the inside and is
				// not a door, so door (11,5) with _d (0,1) needs an object on (10,6).
				bool _blocked = _taken.Contains(_stop) || !doors(_room).Contains(_stop) && (_stop.Item1 < 3 || _stop.Item1 > 10 || _stop.Item2 < 3 || _stop.Item2 > 8);
				var _grab = (x: _kid.x - _d.Item1, y: _kid.y - _d.Item2);
				// The kid only stays on _beside when _stop blocks, _beside is empty and the grab
				// cell passes besides().
				if (!_blocked || _taken.Contains(_beside) || !besides(_room, _kid)(_grab)) continue;
				try {
					string[] _put = _setup.Concat(walk(_room, c => c == _grab)).Concat(keys("S"))
						.Concat(walk(_room, c => c == (_beside.x - _d.Item1, _beside.y - _d.Item2), _d, _grab)).Concat(keys("S w30")).ToArray();
					string _left = lastScreen(new GameRun().run(_put.Concat(new[] { "screen", "quit" }).ToArray()));
					// The door walk is planned from the screen after the kid is left, then one
					// arrow through.
					string _out = new GameRun().run(_put.Concat(walk(_left, c => c == _door)).Concat(new[] { arrow(_way), "wait 60", "screen", "quit" }).ToArray());
					var _hero = at(lastScreen(_out), "hero");
					Assert.Equal(_beside, at(_left, "needy_kid"));
					// In the next room the kid must stand one cell behind the hero, opposite the
					// way he went.
					Assert.Equal((_hero.x - _way.x, _hero.y - _way.y), at(lastScreen(_out), "needy_kid"));
					Assert.DoesNotContain("Exception:", _out);
					return;
				} catch (Exception _e) when (_e.Message.StartsWith("no way")) {
				}
			}
		}
		Assert.Fail("no door to leave by with the kid beside:\n" + _room);
	}
}
