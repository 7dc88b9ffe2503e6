/*
 * Each test drives a fresh game process through a scripted list of key presses, clicks and waits,
 * then checks the text of the captured screens, the log and the saved files. The shared TO_TOWN
 * and TO_YEAR_3 scripts are prefixes that the tests extend with Concat. Tests that reuse one
 * GameRun call run a second time on it to check that state written by the first run persists into
 * the next start.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;
using static Commands;

public class MenuTests {

	/// <summary>
	/// The boot script joined with the tutorial skip, so every test begins in town.
	/// </summary>
	static readonly string[] TO_TOWN = cat(StartTests.BOOT_TO_TUTORIAL, skipTutorial(5, 150));

	/// <summary>
	/// Extends TO_TOWN through the cheat menu's year jump to year 3, then presses Space four times,
	/// 60 waits apart, to get past the year's opening screens.
	/// </summary>
	static readonly string[] TO_YEAR_3 = TO_TOWN.Concat(new[] { "C", "wait 5", "click Jump to year", "wait 5", "click Year 3", "wait 200",
		"Space", "wait 60", "Space", "wait 60", "Space", "wait 60", "Space", "wait 60" }).ToArray();

	[Fact]
	public void aRunSavesOnRoomChangeQuitsWithEscapeAndTheNextRunContinues() {
		GameRun _game = new GameRun();
		string _out = _game.run(TO_TOWN.Concat(cheat(5, "get 50 resources of each", "Close"))
			.Concat(keys("UpArrow", 2)).Concat(keys("RightArrow", 8)).Concat(new[] { "wait 60", "screen", "Escape", "wait 5", "screen", "click Yes", "wait 5", "screen" }).ToArray());
		string[] _screens = screens(_out);
		Assert.Equal(2, _screens.Length);
		Assert.Contains("[bandstand]", _screens[0]);
		Assert.Contains("\"Exit the game?\"", _screens[1]);
		// Taken after the first run ends, so the install_time check at the end only passes if the
		// value was written no earlier than the second run.
		long _started = System.DateTimeOffset.UtcNow.ToUnixTimeSeconds();
		// Reusing _game continues from the first run's save; no movie should replay and the hero
		// should stand where the first screen showed it.
		string _next = _game.run("wait 120", "screen", "quit");
		Assert.DoesNotContain("Movie:", _next);
		Assert.Contains("[bandstand]", _next);
		Assert.Equal(StartTests.heroAt(_screens[0]), StartTests.heroAt(_next));
		Assert.Contains("\"x50\"", _next);
		// The saved install_time must fall between the moment before the second run and now.
		Assert.InRange(save(_game.home).GetProperty("scribing").GetProperty("saved_vars").GetProperty("install_time").GetInt64(), _started, System.DateTimeOffset.UtcNow.ToUnixTimeSeconds());
	}

	[Fact]
	public void timedModeScoresPerSecondLeftAndPerKidThenReturnsToTownAndItsYear() {
		string _out = new GameRun().run(TO_TOWN.Concat(keys("RightArrow", 5)).Concat(new[] { "UpArrow", "wait 30", "click Yes", "wait 150", "screen", "S", "wait 10",
			"C", "wait 5", "click Save 10 kids", "wait 5", "click Force level done", "wait 5", "click Close", "wait 10", "RightArrow", "wait 200",
			"Space", "wait 100", "Space", "wait 100", "Space", "wait 100", "screen", "S", "wait 100", "screen", "S", "wait 100", "screen", "quit" }).ToArray());
		string[] _screens = screens(_out);
		Assert.Contains("\"0 / 7\"", _screens[0]);
		Match _left = Regex.Match(_screens[1], "\"(\\d):(\\d\\d)\"");
		Assert.True(_left.Success, _screens[1]);
		// Converts the "m:ss" time left to seconds, e.g. "1:05" gives 60 + 5 = 65.
		int _seconds = int.Parse(_left.Groups[1].Value) * 60 + int.Parse(_left.Groups[2].Value);
		Assert.Contains("\"10/7\"", _screens[1]);
		// The score is 10 per second left plus 100 per kid with 10 kids saved, so 65 seconds gives
		// 650 + 1000 = 1650.
		Assert.Contains("\"" + (10 * _seconds + 100 * 10) + "\"", _screens[1]);
		Assert.Contains("\"New record!\"", _screens[2]);
		Assert.Contains("[petitioner_1", _screens[3]);
		// After the score screens the game is back in town, still in year 1.
		Assert.Matches("Year Text\\s+Text \"1\"", _screens[3]);
	}

	[Fact]
	public void theBookListsAnObjectFoundByBumpingAndShowsItsInfo() {
		string _out = new GameRun().run(TO_YEAR_3.Concat(new[] { "click No", "wait 20", "click No", "wait 20" }).Concat(keys("S", 6, 30))
			.Concat(new[] { "C", "wait 5", "click Add ingredients for a recipe", "wait 5", "click Close", "wait 10" }).Concat(keys("UpArrow", 2))
			.Concat(new[] { "wait 25", "B", "wait 30", "screen", "click rock", "wait 30", "screen", "Escape", "wait 20", "screen", "Escape", "wait 20", "screen", "quit" }).ToArray());
		string[] _screens = screens(_out);
		Assert.Contains("\"Book of secrets\"", _screens[0]);
		// Two of the 32 entries are found, including the rock reached by pressing UpArrow twice
		// after the ingredients cheat.
		Assert.Contains("\"2/32\"", _screens[0]);
		Assert.Contains("\"rock\"", _screens[0]);
		Assert.Contains("\"flame\"", _screens[0]);
		Assert.Contains("[ui_book_sticker_new]", _screens[0]);
		// Clicking the rock entry opens its info page, which has a Back button.
		Assert.Contains("\"Back\"", _screens[1]);
		Assert.Contains("\"2/32\"", _screens[2]);
		// The first Escape returns from the info page to the list, and the second closes the book.
		Assert.DoesNotContain("Book of secrets", _screens[3]);
	}

	[Fact]
	public void theBookPagesBySevenWithItsButtonsAndComesBackInTheNextRun() {
		GameRun _game = new GameRun();
		string _out = _game.run(TO_YEAR_3.Concat(new[] { "click No", "wait 20", "click No", "wait 20" }).Concat(keys("S", 6, 30))
			.Concat(new[] { "C", "wait 5", "click Fill book of secrets", "wait 5", "click Close", "wait 10", "B", "wait 30", "screen", "click ui_book_button_next", "wait 30", "screen",
				"click ui_book_button_next", "wait 30", "click ui_book_button_back", "wait 30", "screen", "B", "wait 30" })
			.Concat(keys("UpArrow", 1)).Concat(keys("LeftArrow", 3)).Concat(new[] { "wait 60", "quit" }).ToArray());
		string[] _screens = screens(_out);
		Assert.Contains("\"1/4\"", _screens[0]);
		Assert.Contains("\"lost child\"", _screens[0]);
		// On the first page the back button shows its gray variant.
		Assert.Contains("[ui_book_button_back_gray]", _screens[0]);
		Assert.Contains("\"2/4\"", _screens[1]);
		Assert.Contains("\"ram\"", _screens[1]);
		Assert.DoesNotContain("\"lost child\"", _screens[1]);
		// Going next twice and back once leaves the book on page 2 of 4.
		Assert.Contains("\"2/4\"", _screens[2]);
		string _next = _game.run("wait 120", "B", "wait 30", "screen", "quit");
		// The filled book is still complete when the next run starts on the same save.
		Assert.Contains("\"32/32\"", _next);
		Assert.Contains("\"lost child\"", _next);
	}

	[Fact]
	public void aRecordAtYear5ShowsItsNoticeAndTheYearStillEndsWithTheServiceSignedOut() {
		GameRun _game = new GameRun();
		string _out = _game.run(TO_TOWN.Concat(new[] { "C", "wait 5", "click Jump to year", "wait 5", "click Year 5", "wait 100", "Space", "wait 30" }).Concat(keys("S", 6, 40))
			.Concat(new[] { "O", "wait 10", "click Leaderboards", "wait 10" }).Concat(keys("RightArrow", 5)).Concat(keys("UpArrow", 4)).Concat(keys("RightArrow", 1)).Concat(new[] { "wait 30", "click Yes", "wait 200" })
			.Concat(TELEPORT_LESSON)
			.Concat(new[] { "C", "wait 10", "click Save 10 kids", "wait 10", "click Close", "wait 200", "Space", "wait 120" }).Concat(keys("LeftArrow", 6))
			.Concat(new[] { "UpArrow", "wait 30", "screen" }).Concat(keys("S", 4, 60)).Concat(new[] { "screen", "wait 300", "Space", "wait 120" }).Concat(keys("S", 8, 30)).Concat(new[] { "wait 100", "quit" }).ToArray());
		string[] _screens = screens(_out);
		Assert.Contains("\"New record!\"", _screens[0]);
		Assert.Contains("Another year has passed.", _screens[1]);
		Assert.Contains("Cannot show leaderboards: the games service is not signed in", _out);
		Assert.DoesNotContain("Exception:", _out);
		_game.run("wait 120", "quit");
		// The year 5 record is still stored in the save after a later run.
		Assert.Contains("remaining_energy_year_5", save(_game.home).GetProperty("scribing").GetProperty("maximizing_leaderboards").GetRawText());
	}

	[Fact]
	public void theYear3PromptOpensTheStoreOnFunAndTheMailOtherwise() {
		string _out = new GameRun().run(TO_YEAR_3.Concat(new[] { "screen", "click Yes", "wait 20", "screen", "click Yes", "wait 20", "quit" }).ToArray());
		string[] _screens = screens(_out);
		Assert.Contains("\"Are you having fun?\"", _screens[0]);
		Assert.Contains("\"Will you rate the game?\"", _screens[1]);
		// Answering yes to both prompts opens the store page.
		Assert.Contains("OpenURL: market://details?id=com.veldenia.roadnottaken/", _out);
		_out = new GameRun().run(TO_YEAR_3.Concat(new[] { "click No", "wait 20", "screen", "click Yes", "wait 20", "quit" }).ToArray());
		Assert.Contains("\"Will you send us a note?\"", _out);
		// Answering no to the first prompt leads to the note prompt and a mail link instead.
		Assert.Contains("OpenURL: mailto:support@mail.example?", _out);
	}

	[Fact]
	public void theOptionsCheatAndLanguageMenusCloseOnEscapeAndTheOptionsSwitchLanguageAndSaveSoundOff() {
		GameRun _game = new GameRun();
		string _out = _game.run(TO_TOWN.Concat(new[] { "O", "wait 10", "screen", "Escape", "wait 10", "C", "wait 10", "Escape", "wait 10", "O", "wait 10", "click Language", "wait 10", "Escape", "wait 10", "screen",
			"O", "wait 10", "click Sound off", "wait 10", "O", "wait 10", "click Language", "wait 10", "click Français", "wait 30", "O", "wait 10", "screen", "click Succès", "wait 10", "quit" }).ToArray());
		string[] _screens = screens(_out);
		Assert.Contains("\"Close\"", _screens[0]);
		Assert.Contains("\"Version ANDROID", _screens[0]);
		// Each Escape closes its menu, so no help box remains on the second screen.
		Assert.DoesNotContain("UI Help Box", _screens[1]);
		// After switching to French, the options menu shows French labels.
		Assert.Contains("\"Fermer\"", _screens[2]);
		Assert.Contains("\"Son activé\"", _screens[2]);
		Assert.Contains("Cannot show achievements: the games service is not signed in", _out);
		string _prefs = prefs(_game.home);
		// The escaped quotes show that the settings are stored as JSON inside a string within the
		// prefs file.
		Assert.Contains("\\\"sounds_off\\\":true", _prefs);
		Assert.Contains("\\\"language\\\":\\\"fr\\\"", _prefs);
	}
}
