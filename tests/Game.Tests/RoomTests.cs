using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

public class RoomTests {

	static readonly string[] LOAD_DOCTOR_HUT = { "C", "wait 5", "click Load custom room >>", "wait 5", "click doctor_hut", "wait 100" };

	static string[] addObject(string _type, int _page) {
		return new[] { "C", "wait 5", "click Add object to current board >>", "wait 5" }
			.Concat(Enumerable.Repeat(new[] { "click NEXT PAGE ->", "wait 5" }, _page - 1).SelectMany(_c => _c))
			.Concat(new[] { "click " + _type, "wait 10" }).ToArray();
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

	[Fact]
	public void groupsAreCountedPatchesTurnShyAndGrowAndKeyDoorsWait() {
		string[] _s = screens(new GameRun(), walkIntoTheRoomAbove());
		string _counters = _s[6].Substring(_s[6].IndexOf("layer_adjancencies"));
		Assert.Contains("[counter]", _counters);
		Assert.Contains("Text \"2\"", _counters);
		Assert.Contains("[web_shy:", _s[6]);
		Assert.Contains("[door_left_2:close]", _s[6]);
		Assert.Contains("Text \"3\"", _s[7].Substring(_s[7].IndexOf("layer_adjancencies")));
	}

	[Fact]
	public void aWeatherImproverMakesStepsCheaperAndPeacefulWeatherBringsButterflies() {
		string[] _s = screens(new GameRun(), keys("RightArrow", 2), new[] { "screen" }, addObject("fire", 2),
			new[] { "RightArrow", "wait 12", "LeftArrow", "wait 12", "RightArrow", "wait 12", "screen" }, addObject("fire", 2), new[] { "LeftArrow", "wait 22", "screen" });
		Assert.Equal(98, energy(_s[0]));
		Assert.Equal(97, energy(_s[1]));
		Assert.DoesNotContain("[butterfly:", _s[1]);
		Assert.Contains("[butterfly:", _s[2]);
	}

	[Fact]
	public void theGhostChildAppearsOnceAndItIsSaved() {
		GameRun _game = new GameRun();
		string[] _s = screens(_game, walkIntoTheRoomAbove());
		Assert.DoesNotContain("[ghostchild:", _s[3]);
		Assert.Contains("[ghostchild:", _s[4]);
		Assert.Contains("Hello?", _s[5]);
		Assert.Contains("initial", File.ReadAllText(Path.Combine(_game.home, ".roadnottaken", "playerprefs.json")));
	}

	[Fact]
	public void aCustomRoomShowsItsHintAndABumpShowsTheObjectsHint() {
		string[] _s = screens(new GameRun(), new[] { "screen" }, keys("RightArrow", 10), new[] { "screen" });
		Assert.Contains("A doctor lives in this clearing.", _s[0]);
		Assert.Contains("It does not move.", _s[1]);
	}
}
