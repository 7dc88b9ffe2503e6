using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;
using static Commands;

// Objects brought into the doctor's hut with the cheat menu; a first run reads where they landed, a second (same start) plays the moves.
public class BehaviourTests {

	/// <summary>
	/// The four unit steps in ARROWS' order, which sets the order in which throws and paces try
	/// directions.
	/// </summary>
	static readonly (int x, int y)[] DIRS = ARROWS.Values.ToArray();

	static string[] addObjects(params string[] _types) {
		// Each type gets its own cheat menu, and is clicked on all six pages because it shows on
		// only one of them.
		return _types.SelectMany(_t => cat(cheat(5, "Add object to current board >>"), onEveryPage(_t, 6, 20, 5))).ToArray();
	}

	// objects on the board by type, in cells
	static Dictionary<string, List<(int x, int y)>> board(string _screen) {
		int _from = _screen.IndexOf("board tiles_layer");
		// Math.Max keeps the start index at 0 or more when the board marker is missing, since
		// IndexOf throws on -1.
		int _to = _screen.IndexOf("\n    ghost_child", Math.Max(_from, 0));
		var _objects = new Dictionary<string, List<(int x, int y)>>();
		// A screen with no board gives an empty map, so callers that index a type throw
		// KeyNotFoundException.
		if (_from < 0) return _objects;
		// Exactly 16 spaces of indent takes only the board's own objects. The label after the
		// colon is dropped, so "hero:idle1" is counted under hero.
		foreach (Match _m in Regex.Matches(_screen.Substring(_from, (_to < 0 ? _screen.Length : _to) - _from), @"\n {16}frame \[(\w+)(?::\w+)?\] at ([-\d.]+),([-\d.]+)")) {
			float _x = float.Parse(_m.Groups[2].Value, CultureInfo.InvariantCulture), _y = float.Parse(_m.Groups[3].Value, CultureInfo.InvariantCulture);
			if (!_objects.ContainsKey(_m.Groups[1].Value)) _objects[_m.Groups[1].Value] = new List<(int x, int y)>();
			// Scene position to cell: x 5.025 gives 6.075 / 1.35 - 0.5 = 4, and y -2.7 gives 2.
			// Rows grow downward, as in ARROWS.
			_objects[_m.Groups[1].Value].Add(((int)Math.Round((_x + 1.05f) / 1.35f - 0.5f), (int)Math.Round(-_y / 1.35f)));
		}
		return _objects;
	}

	static int dist((int x, int y) _a, (int x, int y) _b) {
		return Math.Abs(_a.x - _b.x) + Math.Abs(_a.y - _b.y);
	}

	/// <summary>
	/// Throws move the hero and update taken, so a Plan follows one sequence of keys and is not
	/// reused for another.
	/// </summary>
	class Plan {
		public HashSet<(int x, int y)> taken;
		public (int x, int y) hero;

		public Plan(Dictionary<string, List<(int x, int y)>> _board) {
			hero = _board["hero"][0];
			taken = new HashSet<(int x, int y)>(_board.Where(_o => _o.Key != "hero").SelectMany(_o => _o.Value));
		}

		public bool free((int x, int y) _c) {
			// The playable area is x 4..11 and y 2..7. The hero's cell is not free, so walks and
			// throws allow it on their own.
			return _c.x >= 4 && _c.x <= 11 && _c.y >= 2 && _c.y <= 7 && !taken.Contains(_c) && _c != hero;
		}

		// keys that walk the hero to _goal (carrying something at _carry when given), or null
		public List<string> walk((int x, int y) _start, (int x, int y) _goal, (int x, int y)? _carry = null) {
			// A step is allowed onto a free cell or the hero's start. While carrying, the carried
			// object's next cell must be free or be the cell the hero is leaving, which lets the
			// hero back away from it.
			return walkKeys(_start, _c => _c == _goal, (_c, _n) => (free(_n) || _n == hero) && (_carry == null || free((_n.x + _carry.Value.x, _n.y + _carry.Value.y)) || (_n.x + _carry.Value.x, _n.y + _carry.Value.y) == _c));
		}

		// keys that grab the object at _what and throw it so that it flies at least _min cells and lands against _target
		public List<string> throwAt((int x, int y) _what, (int x, int y) _target, int _min) {
			foreach (var _d in DIRS) {
				// The hero grabs from the cell just behind the object along _d.
				var _grab = (x: _what.x - _d.x, y: _what.y - _d.y);
				if (!free(_grab) && _grab != hero) continue;
				// No other object may touch the grab cell.
				if (DIRS.Any(_o => (_grab.x + _o.x, _grab.y + _o.y) != _what && taken.Contains((_grab.x + _o.x, _grab.y + _o.y)))) continue;
				var _reach = walk(hero, _grab);
				// Tries flights of _min to 6 cells. For target (8,4), _d (1,0) and _m 2, the
				// object is held at (5,4), crosses 5..7 and lands at (7,4), with the hero throwing
				// from (4,4).
				for (int _m = _min; _m <= 6; _m++) {
					var _launch = (x: _target.x - _d.x * (_m + 1), y: _target.y - _d.y * (_m + 1));
					var _from = (x: _launch.x - _d.x, y: _launch.y - _d.y);
					// The object leaves its own cell only for this check, so it does not block its
					// own flight.
					taken.Remove(_what);
					bool _line = Enumerable.Range(0, _m + 1).All(_i => free((_launch.x + _d.x * _i, _launch.y + _d.y * _i)) || (_launch.x + _d.x * _i, _launch.y + _d.y * _i) == hero) && (free(_from) || _from == hero);
					taken.Add(_what);
					// _reach is checked here rather than before the loop. A missing walk still
					// skips every flight.
					if (!_line || _reach == null) continue;
					taken.Remove(_what);
					var _carry = walk(_grab, _from, _d);
					taken.Add(_what);
					if (_carry == null) continue;
					taken.Remove(_what);
					// From here on, the object sits at its landing cell and the hero at the
					// throwing spot, which later throws and walks start from.
					taken.Add((_target.x - _d.x, _target.y - _d.y));
					hero = _from;
					// The first Space grabs and the second throws.
					return _reach.Concat(new[] { "Space" }).Concat(_carry).Concat(new[] { "Space" }).ToList();
				}
			}
			return null;
		}

		// keys that step back and forth between the hero's cell and a free neighbour
		public List<string> pace(int _steps) {
			// Throws InvalidOperationException when the hero has no free neighbour. An even _steps
			// brings the hero back to where it started.
			var _d = DIRS.First(_o => free((hero.x + _o.x, hero.y + _o.y)));
			return Enumerable.Range(0, _steps).Select(_i => arrow(_i % 2 == 0 ? _d : (-_d.x, -_d.y))).ToList();
		}
	}

	static string[] play(IEnumerable<string> _keys) {
		// Each key gets a screen, so screen i shows the board after key i, and screen 0 the board
		// before any key.
		return _keys.SelectMany(_k => new[] { _k, "wait 20", "screen" }).ToArray();
	}

	static (string[] screens, string home, string first_home) twice(string[] _setup, Func<Dictionary<string, List<(int x, int y)>>, IEnumerable<string>> _plan) {
		GameRun _first = new GameRun();
		// The first run only reads the starting board. The second run repeats the same setup and
		// relies on it giving the same board.
		var _start = board(_first.run(TO_DOCTOR_HUT.Concat(_setup).Concat(new[] { "screen", "quit" }).ToArray()).Split("screen:").Last());
		var _keys = _plan(_start);
		// With no plan, screens is null and home carries the board summary instead, for the
		// failure message.
		if (_keys == null) return (null, string.Join(" ", _start.Select(_o => _o.Key + string.Join("", _o.Value))), null);
		GameRun _game = new GameRun();
		return (checkedScreens(_game.run(TO_DOCTOR_HUT.Concat(_setup).Concat(new[] { "screen" }).Concat(play(_keys)).Concat(new[] { "wait 60", "screen", "quit" }).ToArray())), _game.home, _first.home);
	}

	/// <summary>
	/// Setups are tried in order, and the first one whose board allows a plan is played.
	/// </summary>
	static (string[] screens, string home, string first_home) twice(string[][] _setups, Func<Dictionary<string, List<(int x, int y)>>, IEnumerable<string>> _plan) {
		var _boards = new List<string>();
		foreach (string[] _setup in _setups) {
			var _run = twice(_setup, _plan);
			if (_run.screens != null) return _run;
			_boards.Add(_run.home);
		}
		Assert.Fail("no way found on these boards: " + string.Join(" / ", _boards));
		return (null, null, null);
	}

	// how many objects of _type the saved forest holds outside the hero's room
	static int elsewhere(string _home, string _type) {
		var _game = save(_home).GetProperty("game");
		string _here = _game.GetProperty("room_x").GetInt32() + "_" + _game.GetProperty("room_y").GetInt32();
		return _game.GetProperty("world").GetProperty("rooms").EnumerateObject().Where(_r => _r.Name != _here)
			.Sum(_r => _r.Value.GetProperty("objects").EnumerateArray().Count(_o => _o.GetProperty("type").GetString() == _type));
	}

	[Fact]
	public void aThrownObjectActsOnWhatItLandsAgainst() {
		// Pusher: the ram lands next to the medicine and shoves it one cell on
		var _ram = twice(new[] { cat(new[] { "wait 30" }, addObjects("ram")), addObjects("ram"), addObjects("apple", "ram") }, _b => new Plan(_b).throwAt(_b["ram"][0], _b["medicine"][0], 1));
		var _before = board(_ram.screens[0]);
		var _after = board(_ram.screens.Last());
		Assert.Equal(1, dist(_before["medicine"][0], _after["medicine"][0]));
		Assert.Equal(1, dist(_after["ram"][0], _before["medicine"][0]));
		Assert.Equal(2, dist(_after["ram"][0], _after["medicine"][0]));

		// MutateWhenPushed: the rock thrown 3 cells or more becomes a stone seed
		var _rock = twice(new[] { cat(new[] { "wait 30" }, addObjects("rock")), addObjects("rock"), addObjects("apple", "rock") }, _b => new Plan(_b).throwAt(_b["rock"][0], _b["medicine"][0], 3));
		Assert.False(board(_rock.screens.Last()).ContainsKey("rock"));
		Assert.Single(board(_rock.screens.Last())["stone_seed"]);

		// Teleport: the stone sends what it hits to another room of the forest, and is used up
		string _hit = null;
		// Select is lazy, so _hit ends up as the type whose throw FirstOrDefault kept.
		var _tp = twice(new[] { addObjects("teleport_stone"), addObjects("ram", "teleport_stone"), addObjects("apple", "teleport_stone") }, _b => new[] { "medicine", "apple", "ram" }.Where(_b.ContainsKey).Select(_t => {
			_hit = _t;
			return new Plan(_b).throwAt(_b["teleport_stone"][0], _b[_t][0], 1);
		}).FirstOrDefault(_k => _k != null));
		var _last = board(_tp.screens.Last());
		Assert.False(_last.ContainsKey(_hit) || _last.ContainsKey("teleport_stone"));
		// first_home never ran the throw, so it gives the count before the teleport.
		Assert.Equal(elsewhere(_tp.first_home, _hit) + 1, elsewhere(_tp.home, _hit));
	}

	[Fact]
	public void aGrabShowsTheDropHintAThrownKidCheersAndABumpedParentTalks() {
		// The kid sits on page 3 and the parent on page 4, which takes two and three NEXT PAGE
		// clicks.
		string[] _kid_and_parent = new[] { ("kid", 3), ("parent", 4) }.SelectMany(_t => cat(cheat(5, "Add object to current board >>"), repeat(_t.Item2 - 1, "click NEXT PAGE ->", "wait 5"), new[] { "click " + _t.Item1, "wait 20" })).ToArray();
		var _run = twice(new[] { _kid_and_parent, addObjects("apple").Concat(_kid_and_parent).ToArray(), addObjects("ram").Concat(_kid_and_parent).ToArray() }, _b => {
			if (!_b.ContainsKey("kid") || !_b.ContainsKey("parent")) return null;
			var _plan = new Plan(_b);
			// After this throw, _plan.hero is the throwing spot, so the walk to the parent starts
			// there.
			var _keys = _plan.throwAt(_b["kid"][0], _b["medicine"][0], 2);
			if (_keys == null) return null;
			var _parent = _b["parent"][0];
			var _next = DIRS.Select(_d => (d: _d, keys: _plan.walk(_plan.hero, (_parent.x - _d.x, _parent.y - _d.y)))).FirstOrDefault(_w => _w.keys != null && _plan.free((_parent.x - _w.d.x, _parent.y - _w.d.y)));
			if (_next.keys == null) return null;
			// IndexOf finds the grab's Space. The wait gives the drop hint time to show before the
			// throw.
			_keys.Insert(_keys.IndexOf("Space") + 1, "wait 70");
			return _keys.Concat(new[] { "wait 90" }).Concat(_next.keys).Concat(new[] { arrow(_next.d) });
		});
		int _hint = Array.FindIndex(_run.screens, _x => _x.Contains("Press D to drop"));
		int _cheer = Array.FindIndex(_run.screens, _x => _x.Contains("Wheee!"));
		Assert.True(_hint > 0 && _cheer > _hint, _hint + " " + _cheer);
		Assert.Contains(_run.screens.Skip(_cheer + 1), _x => _x.Contains("Have you seen my child?"));
	}

	[Fact]
	public void creaturesAndSeedsActEachTurn() {
		// Stalker: the wolf closes in on the hero and keeps one cell away; MutateAfter and MutateIf (HeroEnergy<95): both seeds become trees on the 6th turn
		// the wolf moves too: each of the 10 steps goes to the free cell nearest to it on the board the steps before left
		string[] _setup = TO_DOCTOR_HUT.Concat(addObjects("wolf", "stone_seed", "stone_seed_hungry")).Append("screen").ToArray();
		var _keys = new List<string>();
		string[] _screens;
		while (true) {
			// Each step replays the whole run, because the next key depends on where the wolf
			// stands after the steps so far. That makes eleven runs.
			_screens = checkedScreens(new GameRun().run(_setup.Concat(play(_keys)).Concat(new[] { "wait 60", "screen", "quit" }).ToArray()));
			if (_keys.Count == 10) break;
			var _plan = new Plan(board(_screens.Last()));
			var _wolf = board(_screens.Last())["wolf"][0];
			// First throws if the hero is boxed in.
			_keys.Add(arrow(DIRS.Where(_d => _plan.free((_plan.hero.x + _d.x, _plan.hero.y + _d.y))).OrderBy(_d => dist((_plan.hero.x + _d.x, _plan.hero.y + _d.y), _wolf)).First()));
		}
		var _boards = _screens.Select(board).ToList();
		var _dists = _boards.Where(_s => _s.ContainsKey("wolf")).Select(_s => dist(_s["wolf"][0], _s["hero"][0])).ToList();
		Assert.Contains(1, _dists);
		Assert.True(_dists.Skip(_dists.IndexOf(1)).All(_d => _d >= 1 && _d <= 2), string.Join(",", _dists));
		// Screen 4 follows the fourth step, so both seeds must still be seeds there.
		Assert.Equal(2, _boards[4]["stone_seed"].Count);
		Assert.False(_boards.Last().ContainsKey("stone_seed"));
		Assert.Equal(2, _boards.Last()["tree_2"].Count);

		// EatAndPoop: the apple thrown next to the goat is eaten, and a while later the goat leaves its poop
		var _goat = twice(new[] { addObjects("goat"), addObjects("apple", "goat") }, _b => {
			var _plan = new Plan(_b);
			var _keys = _plan.throwAt(_b["apple"][0], _b["goat"][0], 1);
			return _keys == null ? null : _keys.Concat(_plan.pace(8));
		});
		var _g = _goat.screens.Select(board).ToList();
		int _eaten = _g.FindIndex(_s => !_s.ContainsKey("apple"));
		int _poop = _g.FindIndex(_s => _s.ContainsKey("goat_poop"));
		Assert.True(_eaten > 0 && _poop - _eaten >= 2, _eaten + " " + _poop);
	}

	[Fact]
	public void seedsGrowWhenCorneredSurroundedOrAYearOld() {
		// MutateIf Cornered / Surrounded: the seed thrown into a corner and a blocker thrown against it; the cornered seed grows on the next step, the surrounded one when the hero closes its last side
		foreach (string _type in new[] { "stone_seed_cornered", "stone_seed_surrounded" }) {
			int _walked = 0;
			var _run = twice(new[] { addObjects(_type), addObjects("apple", _type) }, _b => {
				// These are the four corners of the area. _w is each wall cell beside a corner, so
				// a throw that lands against it leaves the seed in the corner.
				foreach (var _c in new[] { (x: 11, y: 7), (x: 4, y: 7), (x: 11, y: 2), (x: 4, y: 2) }) {
					foreach (var _w in DIRS.Select(_d => (x: _c.x + _d.x, y: _c.y + _d.y)).Where(_n => _n.x < 4 || _n.x > 11 || _n.y < 2 || _n.y > 7)) {
						var _plan = new Plan(_b);
						var _keys = _plan.throwAt(_b["stone_seed"][0], _w, 1);
						var _block = _keys == null ? null : _plan.throwAt(_b["medicine"][0], _c, 1) ?? _plan.throwAt(_b["apple"][0], _c, 1);
						var _open = DIRS.Select(_d => (x: _c.x + _d.x, y: _c.y + _d.y)).Where(_plan.free).ToList();
						// Only a corner with exactly one open side left is played, so the hero's
						// walk ends on that side and closes it.
						var _walk = _block == null || _open.Count != 1 ? null : _plan.walk(_plan.hero, _open[0]);
						if (_walk == null) continue;
						_walked = _walk.Count;
						return _keys.Concat(_block).Concat(_walk);
					}
				}
				return null;
			});
			var _boards = _run.screens.Select(board).ToList();
			// The final screen comes after the closing wait, so Count - 2 is the screen of the
			// last key. The cornered seed grows one screen after the blocker's throw, which is
			// _walked keys earlier.
			int _last_step = _boards.Count - 2;
			Assert.Equal(_type == "stone_seed_cornered" ? _last_step - _walked + 1 : _last_step, _boards.FindIndex(_s => _s.ContainsKey("tree_2")));
		}

		// MutateIf Age>=: a seed left in the mayor's clearing turns a year old at the year's end and grows on the next year's second step there
		var _year = runScreens(new GameRun(), StartTests.BOOT_TO_TUTORIAL, skipTutorial(10, 150), TO_FIRST_YEAR, TELEPORT_LESSON, addObjects("stone_seed_old"), new[] { "screen" },
			END_FIRST_YEAR, TO_SECOND_YEAR, new[] { "wait 60", "screen" }, play(new[] { "RightArrow", "LeftArrow" })).Select(board).ToList();
		// Screen 1 opens the second year, and screens 2 and 3 follow its two steps.
		Assert.Equal(_year[0]["stone_seed"], _year[1]["stone_seed"]);
		Assert.False(_year[2].ContainsKey("tree_2"));
		Assert.Equal(_year[0]["stone_seed"], _year[3]["tree_2"]);
	}
}
