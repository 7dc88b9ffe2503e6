/*
 * Tests the house years: a run skips the tutorial, jumps to year 2 through the cheat menu, enters
 * the house from its door and walks fixed key sequences to tables, the desk, the basement and back
 * to town. Each test runs its commands in one GameRun and checks the screens dumped along the way,
 * plus the save or prefs files in that run's HOME. The walks are fixed arrow counts, so they
 * depend on the rooms' layouts.
 */
using System.Linq;
using Xunit;
using static Commands;

public class HouseTests {

	// a jump to a year plays the year passing and the mayor's talk (skipped with S)
	static string[] jumpToYear(int _year) {
		// The waits let the year scene play before Space; keys("S", 6, 40) then carries the S
		// presses through the mayor's talk.
		return cat(cheat(5, "Jump to year", "Year " + _year), new[] { "wait 100", "Space", "wait 30" }, keys("S", 6, 40));
	}

	// skip the tutorial, jump to year 2: the mayor gives the house key in front of the house door
	static readonly string[] TO_HOUSE_DOOR = StartTests.BOOT_TO_TUTORIAL.Concat(cheat(5, "Skip tutorial / Back to town")).Concat(new[] { "wait 120" }).Concat(jumpToYear(2)).ToArray();
	/// <summary>
	/// Used both to go in at the house door and, later, to go back in.
	/// </summary>
	static readonly string[] ENTER = { "UpArrow", "wait 150" };

	// out of the house, jump to year 5 (the basement opens), back in and down the stairs to the trophy room
	static readonly string[] TO_THE_TROPHY_ROOM = TO_HOUSE_DOOR.Concat(ENTER).Concat(keys("DownArrow", 2)).Concat(new[] { "wait 120" })
			.Concat(jumpToYear(5)).Concat(keys("RightArrow", 2)).Concat(keys("UpArrow", 2)).Concat(ENTER)
			.Concat(keys("UpArrow", 2)).Concat(keys("RightArrow", 6)).Concat(new[] { "wait 40" })
			.Concat(keys("RightArrow", 1)).Concat(keys("UpArrow", 1)).Concat(keys("RightArrow", 6)).Concat(new[] { "wait 90" }).ToArray();

	[Fact]
	public void equippedBoostsShowInTheHudUpToTheMaxAndInTheOptionsList() {
		string _out = new GameRun().run(TO_HOUSE_DOOR.Concat(cheat(5, "Get all boosts", "Close")).Concat(ENTER)
			.Concat(keys("LeftArrow", 2)).Concat(keys("UpArrow", 3)).Concat(new[] { "UpArrow", "wait 40", "screen", "click Equip", "wait 150", "screen" })
			.Concat(keys("LeftArrow", 3)).Concat(new[] { "wait 45" }).Concat(keys("LeftArrow", 7)).Concat(new[] { "UpArrow", "wait 40", "click Equip", "wait 40" })
			.Concat(keys("DownArrow", 2)).Concat(new[] { "wait 30", "screen", "S", "wait 30" })
			.Concat(keys("UpArrow", 2)).Concat(new[] { "wait 30", "screen", "O", "wait 10", "click Boosts", "wait 10", "click ring", "wait 30", "screen", "quit" }).ToArray());
		// Dumps: 0 at the first table, 1 after its Equip, 2 after the second table's Equip and two
		// steps down, 3 after S and two steps up, 4 on ring in the options' Boosts list.
		string[] _screens = screens(_out);
		Assert.Contains("Equip", _screens[0]);
		Assert.Contains("All food gives more energy: 2", _screens[0]);
		Assert.Contains("Boost Icon", _screens[1]);
		Assert.Contains("Select 1 boost", _screens[1]);
		Assert.Contains("You cannot equip more boosts.", _screens[2]);
		// Equip followed by a quote mark is the button's Text value, so the refusal screen has no
		// Equip button though its message holds the word.
		Assert.DoesNotContain("Equip\"", _screens[2]);
		// Splitting on "Boost Icon" and subtracting one counts its occurrences: two icons at the
		// limit, one after S.
		Assert.Equal(2, _screens[2].Split("Boost Icon").Length - 1);
		Assert.Equal(1, _screens[3].Split("Boost Icon").Length - 1);
		Assert.Contains("[boost_hat:", _screens[3]);
		Assert.Contains("All food gives more energy: 2", _screens[4]);
		Assert.DoesNotContain("Exception:", _out);
	}

	[Fact]
	public void aBoostGotInTheHouseLandsOnItsTableAndTheRoomStaysInPlay() {
		// Dump 0 is taken in the house before the cheat; the boost cheat and one LeftArrow come
		// before dump 1.
		string[] _screens = runScreens(new GameRun(), TO_HOUSE_DOOR, ENTER, new[] { "screen" }, cheat(5, "Get all boosts", "Close"), new[] { "LeftArrow", "wait 30", "screen" });
		Assert.Contains("[boost_ring", _screens[1]);
		// heroAt()[0] must differ between the dumps, so the LeftArrow still moved the hero after
		// the cheat closed.
		Assert.NotEqual(StartTests.heroAt(_screens[0])[0], StartTests.heroAt(_screens[1])[0]);
	}

	[Fact]
	public void theHouseHasCharmsTheNewsletterDeskAndTheWayBackToTown() {
		GameRun _game = new GameRun();
		string _out = _game.run(TO_HOUSE_DOOR.Concat(ENTER).Concat(new[] { "quit" }).ToArray());
		// prefs() holds JSON with escaped quotes; unescaping and removing spaces lets the key
		// match however it was written.
		Assert.Contains("\"unseen_highlight\":true", prefs(_game.home).Replace("\\\"", "\"").Replace(" ", ""));
		// A second, fresh run for dumps at the entry, the desk, the key's table and back in town.
		_out = new GameRun().run(TO_HOUSE_DOOR.Concat(ENTER).Concat(new[] { "screen" }).Concat(keys("UpArrow", 5)).Concat(keys("RightArrow", 3)).Concat(new[] { "wait 20", "screen", "click Close", "wait 10" })
			.Concat(keys("DownArrow", 3)).Concat(keys("RightArrow", 4)).Concat(new[] { "wait 60", "screen" })
			.Concat(keys("LeftArrow", 1)).Concat(new[] { "wait 60" }).Concat(keys("LeftArrow", 4)).Concat(keys("DownArrow", 4)).Concat(new[] { "wait 150", "screen", "quit" }).ToArray());
		string[] _screens = screens(_out);
		Assert.Contains("[housecat_awake:", _screens[0]);
		Assert.Contains("Sign up to our newsletter to hear about new games.", _screens[1]);
		Assert.Contains("[boost_house_key:", _screens[2]);
		Assert.Contains("\"Charms\"", _screens[2]);
		Assert.Contains("[town_fountain:", _screens[3]);
		Assert.DoesNotContain("Exception:", _out);
	}

	[Fact]
	public void theBasementOpensAtYearFiveAndATrophyBannedThereIsLeftOutOfTheNextForestYear() {
		GameRun _game = new GameRun();
		string _out = _game.run(TO_THE_TROPHY_ROOM.Concat(new[] { "screen" })
			.Concat(keys("DownArrow", 2)).Concat(keys("LeftArrow", 5)).Concat(new[] { "DownArrow", "wait 40", "click Ban", "wait 40", "screen", "DownArrow", "wait 40", "click Unban", "wait 60", "screen", "DownArrow", "wait 40", "click Ban", "wait 40" })
			.Concat(keys("UpArrow", 2)).Concat(keys("RightArrow", 6)).Concat(new[] { "wait 90", "screen" }).Concat(keys("LeftArrow", 6)).Concat(new[] { "wait 60" })
			.Concat(keys("LeftArrow", 2)).Concat(keys("DownArrow", 3)).Concat(keys("LeftArrow", 2)).Concat(keys("DownArrow", 1)).Concat(keys("LeftArrow", 1)).Concat(keys("DownArrow", 2)).Concat(new[] { "wait 150" })
			.Concat(keys("RightArrow", 3)).Concat(keys("UpArrow", 2)).Concat(keys("RightArrow", 1)).Concat(new[] { "wait 30", "click Yes", "wait 300", "S", "wait 60", "quit" }).ToArray());
		// Dumps: 0 on arrival in the trophy room, 1 after Ban, 2 after Unban, 3 back upstairs; the
		// goat is banned again before the walk to the forest and its Yes.
		string[] _screens = checkedScreens(_out);
		Assert.Contains("[home_stairs_up:", _screens[0]);
		Assert.Contains("[goat:idle", _screens[0]);
		Assert.Contains("[goat:lift_idle]", _screens[1]);
		Assert.DoesNotContain("[goat:lift_idle]", _screens[2]);
		Assert.Contains("[home_stairs_down:", _screens[3]);
		System.Text.Json.JsonElement _save = save(_game.home);
		// After the next forest year starts, the save lists goat first among banned objects, and
		// its rooms hold a parent but no goat.
		Assert.Equal("goat", _save.GetProperty("trophies").GetProperty("banned_objects")[0].GetString());
		Assert.Equal("normal", _save.GetProperty("game").GetProperty("game_mode").GetString());
		string _rooms = _save.GetProperty("game").GetProperty("world").GetProperty("rooms").GetRawText().Replace(" ", "");
		Assert.Contains("\"type\":\"parent\"", _rooms);
		Assert.DoesNotContain("\"type\":\"goat\"", _rooms);
	}
}
