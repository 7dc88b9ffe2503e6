/*
 * Plays named sounds from a JSON table in which each entry gives a file and a volume that is
 * divided by 100. A name can also be a variant that lists sound names to pick from at random. Each
 * play adds a new AudioSource component to one Sound Manager object, and finished sources are
 * destroyed the next time a source is requested. A per-frame set stops the same name from playing
 * twice in one frame. loop clears that set and steps current_volume toward desired_volume, which
 * soundsOn and soundsOff set. init must run before play.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SoundObject
{
	public AudioSource source;
	private string sound_name;
	public float volume;
	private float master_volume;

	public SoundObject(AudioSource _source, string _name, float _volume, float _master_volume)
	{
		source = _source;
		sound_name = _name;
		volume = _volume;
		master_volume = _master_volume;
	}
	public float position
	{
		set { source.time = value; }
		// Reads -1 when there is no source.
		get { if (source == null) { return -1; } return source.time;}
	}
	public void stop()
	{
		if (source == null) { return; }
		source.Stop();
	}
	public void setVolume(float _volume)
	{
		if (source == null) { return; }
		volume = _volume;
		// Keeps changes relative to the entry's table volume; with table volume 0.8,
		// setVolume(0.5) gives 0.4.
		source.volume = volume * master_volume;
	}
}

public class SoundTransform
{
	public float volume;

	public SoundTransform()
	{
	}
}

public class Sounds {
	
	private static float current_volume = 0;
	private static float desired_volume = 0;
	public static bool sounds_on = false;
	public const bool IGNORE_SOUNDS = false;
	public static Dictionary<string, bool> played_sounds = new Dictionary<string, bool>();
	public static JSONObject json_sounds, json_variants;

	static List<AudioSource> sources = new List<AudioSource>();

	public static SoundObject play(string _sound_name, bool _loops = false, float _start_time = 0, float _volume = 1, bool _only_once_per_frame = true, SoundTransform _sndTransform = null)
	{
		if (!sounds_on) { return null; }
		if (_only_once_per_frame && played_sounds.ContainsKey(_sound_name)) { return null; }//Sounds can only be played once per frame

		played_sounds[_sound_name] = true;//Remember that this sound has been played this frame

		// The name is resolved after the frame guard, so the guard keys on the requested name, not
		// the variant member that is chosen.
		_sound_name = checkSoundName(_sound_name);
		if (_sndTransform == null)
		{
			_sndTransform = new SoundTransform();
		}
		if (!json_sounds[_sound_name].HasField("volume"))
		{
			Main.error("volume is undefined for sound " + _sound_name);
			return null;
		}
        // With table volume 80 and _volume 0.5, the source gets 0.8 * 0.5 = 0.4.
        float master_volume = (float) json_sounds[_sound_name]["volume"].f / 100;
		_sndTransform.volume = master_volume * _volume;

		// The part of the file name before the first dot is the load key; "hit.ogg" becomes "hit".
		string class_name = json_sounds[_sound_name]["file"].str.Split('.')[0];

		float current_time = Time.realtimeSinceStartup;
		AudioClip audio_clip = AssetLoader.LoadAudio(class_name);
        AudioSource audio_source = GetSource();
        audio_source.clip = audio_clip;
        audio_source.loop = _loops;
        if (_loops)
        {
            audio_source.priority = 0;
        }
        // current_time is read before the clip loads, so the start offset (milliseconds turned
        // into seconds) also skips the loading time; _start_time 500 with 0.02 s of loading starts
        // at 0.52 s.
        audio_source.time = _start_time / 1000 + Time.realtimeSinceStartup - current_time;

		audio_source.volume = _sndTransform.volume;

        audio_source.Play();

		return new SoundObject(audio_source, _sound_name, _volume, master_volume);
	}
	public static GameObject soundManager;
	public static void init()
	{
		if (soundManager == null)
		{
			soundManager = new GameObject();
			soundManager.name = "Sound Manager";
		}

		json_sounds = Assets.json_sounds["sounds"];
		json_variants = Assets.json_sounds["variants"];

		// Applies the stored volume, which stays 0 until soundsOn is followed by a fade or by
		// snapVolume.
		soundsVolume(current_volume);
	}
	public static void soundsVolume(float _new_volume)
	{
		foreach (AudioSource snd_channel in sources)
		{
			// Overwrites each source's own volume with the global value, and zero also stops the
			// source.
			if (_new_volume == 0) { snd_channel.Stop(); }
			snd_channel.volume = _new_volume;
		}

		current_volume = _new_volume;
	}
	public static void soundsOn()
	{
		sounds_on = true;
		// Only sets the target; loop then fades current_volume up to it.
		desired_volume = 1;
	}
	public static void snapVolume()
	{
		current_volume = desired_volume;
		soundsVolume(current_volume);
	}
	public static void soundToggle()
	{
		if (sounds_on)
		{
			soundsOff();
		}
		else
		{
			soundsOn();
		}
	}
	public static void soundsOff()
	{
		sounds_on = false;
		desired_volume = 0;
		// Turning off snaps straight to zero instead of fading, which stops all current sources.
		snapVolume();
	}
	public static void loop()
	{
		played_sounds.Clear();
		updateVolume();
	}
	public static void updateVolume()
	{
		if (current_volume < desired_volume)
		{
			// Fades in by 0.033 per call and out by 0.05, clamped at the target; going from 0 to 1
			// takes 31 calls.
			current_volume += 0.033f;
			if (current_volume > desired_volume)
			{
				current_volume = desired_volume;
			}
			soundsVolume(current_volume);
		}
		if (current_volume > desired_volume)
		{
			current_volume -= 0.05f;
			if (current_volume < desired_volume)
			{
				current_volume = desired_volume;
			}
			soundsVolume(current_volume);
		}
	}
	public static string checkSoundName(string _sound_name) {
		if (!json_sounds.keys.Contains(_sound_name))
		{
			if (!json_variants.HasField(_sound_name) || json_variants[_sound_name] == null)
			{
				Main.error("undefined sound and variant: " + _sound_name);
				return null;
			}
			// Picks one member of the variant at random. It must be a plain sound, because
			// variants are not resolved again.
			_sound_name = Funcs.randomArrayElement(json_variants[_sound_name]).str;
			if (!json_sounds.keys.Contains(_sound_name)) {
				Main.error("undefined sound: " + _sound_name + " inside of variant");
				return null;
			}
		}
		return _sound_name;
	}
	static AudioSource GetSource()
	{
		//clear destroyed sounds
		List<AudioSource> _on_sources = new List<AudioSource>();
		// Keeps the sources still playing and destroys the components of those that have stopped.
		for (int i = 0; i < sources.Count; i++)
		{
			if (sources[i].isPlaying)
			{
				_on_sources.Add(sources[i]);
			}
			else
			{
				GameObject.Destroy(sources[i]);
			}
		}

		// The list is swapped only when something was removed.
		if (_on_sources.Count != sources.Count)
		{
			sources = _on_sources;
			_on_sources = null;
		}

		// Every request adds a new component; existing ones are not reused.
		AudioSource _audio_source = soundManager.AddComponent<AudioSource>();
		_audio_source.playOnAwake = false;
		_audio_source.Stop();
		sources.Add(_audio_source);
		return _audio_source;
	}
	public static SoundObject playIfExists(string _name, string _default = "")
	{
		if (isSound(_name))
		{
			return (Sounds.play(_name));
		}
		else if (_default != string.Empty)
		{
			return (Sounds.play(_default));
		}
		return null;
	}
	
	public static bool isSound(string _sound_name)
	{
		// Accepts variant names too, so playIfExists can hand a variant to play.
		if (!json_sounds.keys.Contains(_sound_name) && json_variants.keys.IndexOf(_sound_name) == -1)
		{
			return false;
		}
		return true;
	}
}
