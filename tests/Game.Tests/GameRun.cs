/*
 * Launches Game.dll through dotnet on a commands file and returns what it printed, the folder in
 * home serving as both the file's place and HOME.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Runs the program as its user does: `Game <commands-file>`, with HOME pointing at a save folder of the test's own.
public class GameRun {
	public string home = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
	public string output = "";

	public GameRun() {
		Directory.CreateDirectory(home);
	}

	public string run(params string[] _commands) {
		string _file = Path.Combine(home, "commands.txt");
		File.WriteAllLines(_file, _commands);
		ProcessStartInfo _info = new ProcessStartInfo("dotnet", "\"" + Path.Combine(AppContext.BaseDirectory, "Game.dll") + "\" \"" + _file + "\"");
		_info.RedirectStandardOutput = true;
		_info.RedirectStandardError = true;
		_info.UseShellExecute = false;
		_info.WorkingDirectory = AppContext.BaseDirectory;
		_info.Environment["HOME"] = home;
		using (Process _process = Process.Start(_info)) {
			// stderr drains in the background while stdout is read to the end, so a full stderr
			// pipe cannot stall the child.
			var _err = _process.StandardError.ReadToEndAsync();
			output = _process.StandardOutput.ReadToEnd();
			// Waits 240000 ms; both checks fail the test, with stderr and stdout, on a hang or a
			// non-zero exit.
			Assert.True(_process.WaitForExit(240000), "the game did not end");
			Assert.True(_process.ExitCode == 0, "exit code " + _process.ExitCode + "\n" + _err.Result + "\n" + output);
		}
		return output;
	}

	// the text that `screen` printed last
	public string lastScreen() {
		int _at = output.LastIndexOf("screen:");
		return _at < 0 ? "" : output.Substring(_at);
	}
}
