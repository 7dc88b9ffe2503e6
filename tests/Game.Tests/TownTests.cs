/*
 * Plays town and tutorial scripts written in a compact step language. play expands each script
 * into GameRun commands, always after BOOT_TO_TUTORIAL and ending with quit, and returns what
 * checkedScreens makes of the output. Assertions index the dumps in the order of the script's
 * screen steps. SKIP_TUTORIAL lands in town, and TO_THE_HOUSE_EXTERIOR walks on from there.
 */
using System.Collections.Generic;
using System.Linq;
using Xunit;
using static Commands;

public class TownTests {

	// the tutorial's rooms: (0,0) parent's story, (1,0) grab and throw, (1,1) carry, (1,2) open the door and move a tree, (0,2) eat, (0,1) open the door and take the kid
	const string TUTORIAL_TO_THE_KID = "S60 D R8 w30 U R2 SP w20 SP w30 R D5 w30 D2 R2 SP w20 L w20 SP w30 D5 w30 L D SP R3 SP w40 L6 D SP w20 R SP w40 D L3 w40 D L4 w20 U5 w40 R4 U2 L SP w20 D SP w40 U3 L4 U SP w20 L SP w40 L D SP w20 R2 U3 w40";
	const string SKIP_TUTORIAL = "C click:Skip_tutorial_/_Back_to_town w90";
	const string TO_THE_HOUSE_EXTERIOR = "U2 R8 w40 R10 w40";

	// "R3": three steps right; "S5": skip five times; "SP": Space (grab, throw, next scene part); "C"/"O": cheat/options menu; "click:A_B": click "A B"; "wN": wait N frames
	static string[] play(string _steps) {
		List<string> _commands = new List<string>(StartTests.BOOT_TO_TUTORIAL);
		// Tokens split on spaces, with empty ones dropped. SP must be matched before the fallback,
		// which would read it as S with count "P" and throw.
		foreach (string _step in _steps.Split(' ', System.StringSplitOptions.RemoveEmptyEntries)) {
			if (_step == "screen") _commands.Add("screen");
			else if (_step == "SP") _commands.AddRange(new[] { "Space", "wait 20" });
			else if (_step == "C" || _step == "O") _commands.AddRange(new[] { _step, "wait 20" });
			else if (_step.StartsWith("click:")) _commands.AddRange(new[] { "click " + _step.Substring(6).Replace('_', ' '), "wait 20" });
			else if (_step[0] == 'w') _commands.Add("wait " + _step.Substring(1));
			else {
				// A bare letter means once, otherwise the rest is the count: "R8" gives 8 and "D"
				// gives 1. Arrows use the first ARROWS key starting with that letter, and an
				// unknown letter throws. S is passed 8, arrows 10.
				int _times = _step.Length > 1 ? int.Parse(_step.Substring(1)) : 1;
				_commands.AddRange(_step[0] == 'S' ? keys("S", _times, 8) : keys(ARROWS.Keys.First(_k => _k[0] == _step[0]), _times, 10));
			}
		}
		_commands.Add("quit");
		return checkedScreens(new GameRun().run(_commands.ToArray()));
	}

	[Fact]
	public void theTutorialTeachesEachActionAndEndsInTownWhenTheKidIsThrownHomeToItsParent() {
		// The dumps are, in order: the parent talking, the kid held before the drop, the kid home
		// with "1 / 1", and town.
		string[] _screens = play("U2 R w60 screen " + TUTORIAL_TO_THE_KID + " screen U SP w60 screen w200 screen");
		Assert.Contains("[parent:talk]", _screens[0]);
		Assert.Contains("Drop the child next to the parent.", _screens[1]);
		Assert.Contains("[kid:lift_idle]", _screens[1]);
		Assert.DoesNotContain("[parent:trip]", _screens[1]);
		Assert.Contains("The child is home!", _screens[2]);
		Assert.Contains("\"1 / 1\"", _screens[2]);
		Assert.Contains("[petitioner_timed:", _screens[3]);
	}

	[Fact]
	public void dyingInTheTutorialAsksToRestartItAndYesStartsItAgain() {
		// Die Now empties energy. S then answers the retry prompt, and the tutorial restarts with
		// the parent's trip.
		string[] _screens = play("C click:Die_Now w30 click:Close w200 screen S w120 screen");
		Assert.Contains("You have no energy left. Try again?", _screens[0]);
		Assert.DoesNotContain("Try again?", _screens[1]);
		Assert.Contains("[parent:trip]", _screens[1]);
		Assert.Contains("[hero:idle", _screens[1]);
	}

	[Fact]
	public void theHouseNeedsItsKeyTheDeepForestIsClosedWithoutTheHardModeBoostAndTheForestPetitionerStartsAYear() {
		// The dumps are, in order: the locked house, the closed deep forest, the petitioner's
		// question, and the year started with energy 100.
		string[] _screens = play(SKIP_TUTORIAL + " " + TO_THE_HOUSE_EXTERIOR + " R4 U w40 screen R3 D2 R w40 screen click:OK U4 R w40 screen click:Yes w200 screen");
		Assert.Contains("It does not move.", _screens[0]);
		Assert.Contains("[house_2:idle1]", _screens[0]);
		Assert.Contains("The deep forest is closed.", _screens[1]);
		Assert.Contains("Children are lost. Will you go to the forest?", _screens[2]);
		Assert.DoesNotContain("[petitioner_1:", _screens[3]);
		Assert.Contains("[parent:", _screens[3]);
		Assert.Contains("\"100\"", _screens[3]);
	}

	[Fact]
	public void theFishermanReplaysTheTutorial() {
		string[] _fisherman = play(SKIP_TUTORIAL + " U2 R8 w40 R6 D3 R w40 S15 R w40 screen click:Yes w300 screen");
		Assert.Contains("Is this you?", _fisherman[0]);
		Assert.Contains("[parent:trip]", _fisherman[1]);
		Assert.Contains("\"0 / 1\"", _fisherman[1]);
	}

	[Fact]
	public void theMayorHandsOverTheHouseKeyAfterTheFirstYearAndOpensTheDeepForestLater() {
		string _first_year = SKIP_TUTORIAL + " " + TO_THE_HOUSE_EXTERIOR + " R7 U2 R w40 click:Yes w200 S40 O w20 click:Teleport_to_the_mayor w200 S40 C click:Force_level_done w10 click:Close w400 S40 w100";
		string[] _key = play(_first_year + " U L6 w30 S40 w200 SP SP SP SP w200 screen S40 w200 U w200 screen");
		Assert.Contains("Here is the key to your house.", _key[0]);
		Assert.Contains("[housecat_awake:", _key[1]);
		// Jumps to year 3. Two prompts are declined before walking right into the now-open deep
		// forest, which has two children to find.
		string[] _deep_forest = play(SKIP_TUTORIAL + " C click:Jump_to_year click:Year_3 w300 SP SP SP SP w200 screen click:No w40 click:No w40 S30 w300 screen R6 w40 click:Yes w300 screen");
		Assert.Contains("The deep forest is open now.", _deep_forest[0]);
		Assert.Contains("[door_deepforest:", _deep_forest[0]);
		Assert.DoesNotContain("[door_deepforest:", _deep_forest[1]);
		Assert.Contains("\"0 / 2\"", _deep_forest[2]);
	}
}
