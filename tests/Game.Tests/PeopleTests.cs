/*
 * Plays whole scripted runs through GameRun and checks the screens they print: gifts raising the
 * relation with Ivy, buying medicine, grave texts, and the credits handing back to play. Each test
 * builds one flat command list with steps, which splices fixed sequences such as TO_TOWN, TO_IVY
 * and RESOURCES between single commands. Each "screen" command adds one dump, so assertion indices
 * follow the order of "screen" in the script. The grave test needs two runs: the first dump shows
 * where the grave landed before walkInto builds the route to it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;
using static Commands;

public class PeopleTests {

	/// <summary>
	/// Opens the cheat menu, takes 50 resources of each kind and closes it. The doctor test's
	/// counts start from this stock.
	/// </summary>
	static readonly string[] RESOURCES = { "C", "wait 10", "click get 50 resources of each", "wait 5", "click Close", "wait 10" };
	// from the hero's town cell (or from the cell below Ivy) into Ivy
	static readonly string[] TO_IVY = { "LeftArrow", "wait 20", "UpArrow", "wait 20", "UpArrow", "wait 90" };
	/// <summary>
	/// Starts with DownArrow where TO_IVY starts with LeftArrow, then uses the same two UpArrow
	/// steps and long wait.
	/// </summary>
	static readonly string[] BACK_TO_IVY = { "DownArrow", "wait 20", "UpArrow", "wait 20", "UpArrow", "wait 90" };

	/// <summary>
	/// Flattens its arguments in order. A string[] is spliced in element by element, and anything
	/// else is cast to string, so an argument of any other type throws InvalidCastException.
	/// </summary>
	static string[] steps(params object[] _parts) {
		List<string> _list = new List<string>();
		foreach (object _part in _parts) {
			if (_part is string[] _many) _list.AddRange(_many); else _list.Add((string)_part);
		}
		return _list.ToArray();
	}

	// the board's objects on a screen: name and cell
	static List<(string name, (int x, int y) cell, string label)> objects(string _screen) {
		// Takes the text after the last board header and before the first ghost_child header.
		// objectsIn receives it with a regex of names: shadow suffixes, flame, hair, butterfly and
		// kid_alert.
		return objectsIn(_screen.Split("\n    board\n").Last().Split("\n    ghost_child")[0], "_shadow$|flame|hair|butterfly|kid_alert");
	}

	// the keys of a shortest walk over the room's free cells, ending with a step into _cell
	static string[] walkInto(string _screen, (int x, int y) _cell) {
		var _objs = objects(_screen);
		var _taken = _objs.Select(o => o.cell).ToHashSet();
		// The walk starts from the hero's cell. A neighbour is allowed if it is the target or an
		// untaken cell within columns 3..10 and rows 3..8, so the target may itself hold an
		// object, as the grave does. A null route throws, and paced is given 20.
		var _keys = walkKeys(_objs.First(o => o.name == "hero").cell, c => c == _cell, (c, n) => n == _cell || n.x is >= 3 and <= 10 && n.y is >= 3 and <= 8 && !_taken.Contains(n));
		return paced(_keys ?? throw new Exception("no way into " + _cell), 20);
	}

	[Fact]
	public void aGiftRaisesTheRelationByTheNPCsPreferences() {
		// Ivy likes rice (x2: Strangers -> Friends), dislikes berries (x0), is indifferent to copper (x1: one level)
		string _out = new GameRun().run(steps(TO_TOWN, RESOURCES, "C", "wait 10", "click NPC cheats >>", "wait 10", "click NPCs accept unlimited gifts", "wait 30",
			TO_IVY, "S", "wait 60", "click Give rice", "wait 90", "S", "wait 200", repeat(7, "S", "wait 120"), "click Equip", "wait 60",
			BACK_TO_IVY, "screen", "click A girl", "wait 60", "S", "wait 60",
			BACK_TO_IVY, "click Give berries", "wait 90", "screen", "S", "wait 150", "screen",
			BACK_TO_IVY, "click Give copper", "wait 90", "S", "wait 150", "screen", "quit"));
		string[] _s = screens(_out);
		Assert.Contains("\"Are you a girl or a boy?\"", _s[0]);
		// Berries are disliked (x0), so Ivy turns sad and the next dump shows no level change.
		// Copper (x1) then raises the relation one level, from Friends to Good friends.
		Assert.Contains("[npc_girl_nature:sad", _s[1]);
		Assert.DoesNotContain("now Good friends", _s[2]);
		Assert.Contains("\"You and Ivy are now Good friends.\"", _s[3]);
		Assert.DoesNotContain("Exception:", _out);
	}

	[Fact]
	public void theDoctorTakesThePriceAndGivesMedicine() {
		// _again is replayed after each talk: one step up, then two steps down.
		string[] _to_doctor = { "RightArrow", "wait 20", "RightArrow", "wait 20", "RightArrow", "wait 20", "DownArrow", "wait 60" };
		string[] _again = { "UpArrow", "wait 20", "DownArrow", "wait 20", "DownArrow", "wait 60" };
		string _out = new GameRun().run(steps(TO_TOWN, RESOURCES, _to_doctor, "S", "wait 60", _again, "click Pay with copper (3)", "wait 150", "screen",
			"S", "wait 60", _again, "screen", "quit"));
		string[] _s = screens(_out);
		Assert.Contains("\"Here is your medicine.\"", _s[0]);
		Assert.Contains("\"Do you want medicine?\"", _s[1]);
		// Counts come from the 50 of each granted by RESOURCES. Paying 3 copper leaves 50 - 3 =
		// x47, and one item received gives 50 + 1 = x51.
		Assert.Contains("\"x47\"", _s[1]);
		Assert.Contains("\"x51\"", _s[1]);
		Assert.DoesNotContain("Exception:", _out);
	}

	[Fact]
	public void gravesShowTheirText() {
		// the grave lands at random: a first run reads where, the second walks into it
		string[] _add = steps(TO_TOWN, cheat(10, "Add object to current board >>", "NEXT PAGE ->"), "click grave", "wait 30");
		// This run only reads where the grave stands. The second run replays the identical _add
		// prefix before walking, so it relies on the grave landing on the same cell.
		string _town = screens(new GameRun().run(steps(_add, "screen", "quit")))[0];
		string _out = new GameRun().run(steps(_add, walkInto(_town, objects(_town).First(o => o.name == "grave").cell), "wait 90", "screen", "quit"));
		Assert.Contains("\"Here lies a ranger.\"", screens(_out)[0]);
		// the lost lover: Ivy dies of the forced effect, her grave stands by the house
		_out = new GameRun().run(steps(TO_TOWN, "C", "wait 10", "click NPC cheats >>", "wait 10", "click Force effect: death_lover", "wait 30",
			TO_IVY, "S", "wait 90", "DownArrow", "wait 20", repeat(7, "RightArrow", "wait 20"), "UpArrow", "wait 20", repeat(12, "RightArrow", "wait 30"),
			"RightArrow", "wait 20", "RightArrow", "wait 20", "UpArrow", "wait 160", "screen", "quit"));
		string _grave = screens(_out)[0];
		Assert.Contains("\"Ivy\"", _grave);
		Assert.Contains("\"Rest in peace.\"", _grave);
		Assert.DoesNotContain("Exception:", _out);
	}

	[Fact]
	public void theCreditsEndBackInTheGame() {
		// Left then down from the town leads into the credits. The first dump is taken inside
		// them, and the second after a 300-frame wait.
		string _out = new GameRun().run(steps(TO_TOWN, "LeftArrow", "wait 20", "DownArrow", "wait 60", "screen", "wait 300", "screen", "quit"));
		string[] _s = screens(_out);
		Assert.Contains("[credits_scene:", _s[0]);
		// Once the credits end, the hero and the credits sign are on screen again.
		Assert.DoesNotContain("[credits_scene:", _s[1]);
		Assert.Contains("[hero:", _s[1]);
		Assert.Contains("[credits_sign]", _s[1]);
	}
}
