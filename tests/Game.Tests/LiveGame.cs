using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;

// The program run in this process, as Program.Main runs it, on commands the test types one at a time:
// between two commands the frame loop waits for the next line, so the test can look at the game's objects.
public class LiveGame : TextReader {
	/// <summary>
	/// There is one game per test process, run on its own thread and shared by every caller.
	/// </summary>
	private static LiveGame instance;
	private readonly BlockingCollection<string> lines = new BlockingCollection<string>();
	private readonly SemaphoreSlim waiting = new SemaphoreSlim(0);

	public static LiveGame get() {
		if (instance == null) {
			instance = new LiveGame();
			string _home = Path.Combine(Path.GetTempPath(), "game-live-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(_home);
			// HOME is set for the whole process before the scene is created, so saves go to a
			// folder of this process's own.
			Environment.SetEnvironmentVariable("HOME", _home);
			Thread _thread = new Thread(() => {
				Program.createScene();
				UnityEngine.FrameLoop.run(instance);
			});
			_thread.IsBackground = true;
			_thread.Start();
			// This waits for the first ReadLine, meaning the frame loop is up and idle.
			instance.waiting.Wait();
			instance.send(StartTests.BOOT_TO_TUTORIAL);
		}
		return instance;
	}

	public override string ReadLine() {
		// The Release tells send that the last command has run. Take then holds the frame loop
		// until the next line arrives.
		waiting.Release();
		return lines.Take();
	}

	// what the commands printed (the log and `screen`)
	public string output(params string[] _commands) {
		TextWriter _console = Console.Out;
		StringWriter _out = new StringWriter();
		// Console.Out is swapped for the whole process while the commands run, and it is restored
		// even when send times out.
		Console.SetOut(_out);
		try {
			send(_commands);
		} finally {
			Console.SetOut(_console);
		}
		return _out.ToString();
	}

	public void send(params string[] _commands) {
		foreach (string _command in _commands) {
			lines.Add(_command);
			// Each wait pairs with the Release of the following ReadLine, so a command counts as
			// done only when the game asks for the next one.
			if (!waiting.Wait(120000)) {
				throw new TimeoutException("the game did not take " + _command);
			}
		}
	}
}
