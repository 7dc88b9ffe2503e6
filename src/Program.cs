/*
 * Command text comes from the file named by the first argument, or from standard input when none
 * is given, and the reader is disposed once FrameLoop.run returns. All scene objects exist before
 * the first frame runs.
 */
using UnityEngine;
using System.IO;

// The start: builds what the Unity scene holds (the cameras and the Main object with the fields the scene sets), then runs the frame loop on the typed commands.
public static class Program {

	public static void Main(string[] _args) {
		createScene();
		using (TextReader _commands = _args.Length > 0 ? new StreamReader(_args[0]) : System.Console.In) {
			FrameLoop.run(_commands);
		}
	}

	public static global::Main createScene() {
		new GameObject("Main Camera").AddComponent<Camera>().orthographicSize = 5.4f;
		new GameObject("UI Camera").AddComponent<Camera>().orthographicSize = 5.4f;
		// A 1x1 white texture; Apply pushes the SetPixel change so sprites cut from it draw white.
		Texture2D _tex = new Texture2D(1, 1, TextureFormat.RGBA32, false);
		_tex.SetPixel(0, 0, Color.white);
		_tex.Apply();
		// At 100 pixels per unit the sprite is 0.01 units square, pivoted at its centre.
		Sprite _white_box = Sprite.Create(_tex, new Rect(0, 0, 1, 1), new Vector2(0.5f, 0.5f), 100);
		_white_box.name = "white_box";

		GameObject _prefabs = new GameObject("prefabs");
		// Children of this inactive object are inactive in the hierarchy, so the glow particle and
		// button tap objects stay hidden.
		_prefabs.SetActive(false);
		GameObject _glow_particle = new GameObject("glow particle");
		_glow_particle.transform.SetParent(_prefabs.transform);
		_glow_particle.AddComponent<SpriteRenderer>().sprite = _white_box;
		GlowManager _glow = new GameObject("GlowManager").AddComponent<GlowManager>();
		_glow._particlePrefab = _glow_particle;

		GameObject _main_object = new GameObject("Main");
		global::Main _main = _main_object.AddComponent<global::Main>();
		_main.white_box = _white_box;
		_main.button_book = _main.button_options = _main.tv_book = _main.tv_options = _white_box;
		_main._loading_background = new GameObject("loading background");
		_main._loading_background_english_tvos = new GameObject("loading background tvos");
		_main.button_tap_prefab = new GameObject("button tap");
		_main.button_tap_prefab.transform.SetParent(_prefabs.transform);
		_main.button_tap_prefab.AddComponent<SpriteRenderer>().sprite = _white_box;
		// No ControlDispatcher is added in this method; GetComponent gives null unless the Main
		// object already carries one.
		_main.controlDispatcher = _main_object.GetComponent<ControlDispatcher>();
		return _main;
	}
}
