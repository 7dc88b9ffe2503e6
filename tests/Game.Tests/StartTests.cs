/*
 * Boots a scripted run from the title into the tutorial and checks that the hero moves.
 * BOOT_TO_TUTORIAL and heroAt are public so the other test classes reuse them, and heroAt fails
 * the test with the whole dump when no hero line is found.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;
using static Commands;

public class StartTests {

	public static readonly string[] BOOT_TO_TUTORIAL = { "wait 60", "Space", "wait 30", "Space", "wait 30", "Space", "wait 30", "Space", "wait 60" };

	public static float[] heroAt(string _screen) {
		Match _m = Regex.Match(_screen, @"\[hero:\w+\] at ([-\d.]+),([-\d.]+)");
		Assert.True(_m.Success, "no hero on screen:\n" + _screen);
		return new float[] { num(_m.Groups[1].Value), num(_m.Groups[2].Value) };
	}

	[Fact]
	public void bootsThroughTheTitleIntoTheTutorialAndTheHeroWalks() {
		GameRun _game = new GameRun();
		// The first dump is taken before the boot keys, so it shows the title text and no hero.
		string _out = _game.run(new[] { "wait 60", "screen" }.Concat(BOOT_TO_TUTORIAL).Concat(new[] { "screen", "RightArrow", "wait 20", "screen", "quit" }).ToArray());
		Assert.Contains("Movie: test title.mp4", _out);
		string[] _screens = screens(_out);
		Assert.Contains("Every year, children get lost in the forest.", _screens[0]);
		Assert.DoesNotContain("[hero:", _screens[0]);
		Assert.Contains("[parent:", _screens[1]);
		Assert.Contains("[tutorial_path_1b]", _screens[1]);
		float[] _before = heroAt(_screens[1]);
		float[] _after = heroAt(_screens[2]);
		// A right step must raise x by more than one unit and leave y unchanged.
		Assert.True(_after[0] > _before[0] + 1, "the hero did not step right: " + _before[0] + " -> " + _after[0]);
		Assert.Equal(_before[1], _after[1]);
		Assert.DoesNotContain("Exception:", _out);
	}
}
