using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.RegularExpressions;
using Xunit;

// What the tests share: the commands they type, the screens a run printed, the save it left, the board's objects and walks over it.
public static class Commands {

	public static string[] cat(params string[][] _parts) {
		return _parts.SelectMany(_p => _p).ToArray();
	}

	public static string[] repeat(int _times, params string[] _commands) {
		return Enumerable.Repeat(_commands, _times).SelectMany(_c => _c).ToArray();
	}

	// a key pressed _times times, each press followed by _wait frames
	public static string[] keys(string _key, int _times, int _wait = 15) {
		return repeat(_times, _key, "wait " + _wait);
	}

	// the cheat menu opened and its entries clicked, each followed by _wait frames
	public static string[] cheat(int _wait, params string[] _clicks) {
		return new[] { "C", "wait " + _wait }.Concat(_clicks.SelectMany(_c => new[] { "click " + _c, "wait " + _wait })).ToArray();
	}

	public static string[] skipTutorial(int _wait, int _after) {
		return new[] { "C", "wait " + _wait, "click Skip tutorial / Back to town", "wait " + _after };
	}

	// in "Add object", _type clicked on each of _pages pages (on whichever page shows it)
	public static string[] onEveryPage(string _type, int _pages, int _click_wait, int _page_wait) {
		return repeat(_pages, "click " + _type, "wait " + _click_wait, "click NEXT PAGE ->", "wait " + _page_wait);
	}

	public static readonly string[] TO_TOWN = cat(StartTests.BOOT_TO_TUTORIAL, skipTutorial(10, 120));
	// the cheat menu's custom room of the doctor, away from the start room
	public static readonly string[] TO_DOCTOR_HUT = cat(StartTests.BOOT_TO_TUTORIAL, skipTutorial(5, 120), new[] { "C", "wait 5", "click Load custom room >>", "wait 5", "click doctor_hut", "wait 300" });

	public static readonly string[] S6 = keys("S", 6, 15);
	// from the town's fountain to the easy petitioner at the house, and yes
	public static readonly string[] TO_FIRST_YEAR = cat(keys("UpArrow", 2, 10), keys("RightArrow", 18, 10), new[] { "wait 60" },
		keys("RightArrow", 7, 10), keys("UpArrow", 2, 10), new[] { "wait 20", "RightArrow", "wait 30", "click Yes", "wait 400" });
	public static readonly string[] TELEPORT_LESSON = cat(S6, new[] { "O", "wait 20", "Escape", "wait 10", "click Teleport to the mayor", "wait 150" }, S6);
	// the mayor stands above the hero: yes ends the year, its scenes skipped
	public static readonly string[] END_FIRST_YEAR = cat(new[] { "UpArrow", "wait 30", "click Yes", "wait 60" }, S6, new[] { "wait 300", "Space", "wait 120" }, keys("S", 8, 30), new[] { "wait 100" });
	// from the house's door to the petitioner of the second year, and yes
	public static readonly string[] TO_SECOND_YEAR = cat(keys("DownArrow", 2, 10), keys("RightArrow", 3, 10), keys("UpArrow", 4, 10), new[] { "RightArrow", "wait 30", "click Yes" });

	public static string[] screens(string _out) {
		// Skip(1) drops the output that comes before the first screen.
		return _out.Split("screen:").Skip(1).ToArray();
	}

	// the screens of a run that threw nothing
	public static string[] checkedScreens(string _out) {
		// Any exception printed during the run fails the test.
		Assert.DoesNotContain("Exception:", _out);
		return screens(_out);
	}

	public static string[] runScreens(GameRun _game, params string[][] _parts) {
		return checkedScreens(_game.run(cat(_parts).Append("quit").ToArray()));
	}

	public static string lastScreen(string _out) {
		return _out.Substring(_out.LastIndexOf("screen:"));
	}

	public static string prefs(string _home) {
		// The prefs file sits under the run's home directory.
		return File.ReadAllText(Path.Combine(_home, ".roadnottaken", "playerprefs.json"));
	}

	public static JsonElement save(string _home) {
		// The save is a JSON string inside the prefs JSON, so it is parsed twice.
		return JsonDocument.Parse(JsonDocument.Parse(prefs(_home)).RootElement.GetProperty("save").GetString()).RootElement;
	}

	public static float num(string _s) {
		return float.Parse(_s, CultureInfo.InvariantCulture);
	}

	// the objects drawn in a board's text but those whose name matches _skip: name, cell (from the "at x,y" positions), animation label
	public static List<(string name, (int x, int y) cell, string label)> objectsIn(string _board, string _skip) {
		return Regex.Matches(_board, @"frame \[(\w+)(?::(\w+))?\] at ([-\d.]+),([-\d.]+)").Cast<Match>()
			.Where(m => !Regex.IsMatch(m.Groups[1].Value, _skip))
			.Select(m => (m.Groups[1].Value, ((int)Math.Round((num(m.Groups[3].Value) - 0.98) / 1.35), (int)Math.Round(1 - num(m.Groups[4].Value) / 1.35)), m.Groups[2].Value)).ToList();
	}

	/// <summary>
	/// Down is +y, because cell rows are the negated scene y.
	/// </summary>
	public static readonly Dictionary<string, (int x, int y)> ARROWS = new Dictionary<string, (int x, int y)> { { "RightArrow", (1, 0) }, { "LeftArrow", (-1, 0) }, { "DownArrow", (0, 1) }, { "UpArrow", (0, -1) } };

	public static string arrow((int x, int y) _d) {
		// Throws for anything but a unit step.
		return ARROWS.First(a => a.Value == _d).Key;
	}

	// the arrow keys of a shortest walk from _from to a cell meeting _goal, each step from a cell to the next taken where _step allows; null when there is none
	public static List<string> walkKeys((int x, int y) _from, Func<(int x, int y), bool> _goal, Func<(int x, int y), (int x, int y), bool> _step) {
		// Only _from has a null key, which stops the walk back.
		var _prev = new Dictionary<(int x, int y), ((int x, int y) cell, string key)> { { _from, (_from, null) } };
		var _queue = new Queue<(int x, int y)>(new[] { _from });
		while (_queue.Count > 0) {
			var _c = _queue.Dequeue();
			if (_goal(_c)) {
				List<string> _keys = new List<string>();
				for (var _p = _c; _prev[_p].key != null; _p = _prev[_p].cell) _keys.Insert(0, _prev[_p].key);
				return _keys;
			}
			foreach (var _d in ARROWS) {
				var _n = (x: _c.x + _d.Value.x, y: _c.y + _d.Value.y);
				// Nothing bounds the grid here, so _step must reject cells outside a finite area,
				// or an unreachable goal never returns.
				if (!_prev.ContainsKey(_n) && _step(_c, _n)) {
					_prev[_n] = (_c, _d.Key);
					_queue.Enqueue(_n);
				}
			}
		}
		return null;
	}

	// keys, each followed by _wait frames
	public static string[] paced(IEnumerable<string> _keys, int _wait) {
		return _keys.SelectMany(_k => new[] { _k, "wait " + _wait }).ToArray();
	}
}
