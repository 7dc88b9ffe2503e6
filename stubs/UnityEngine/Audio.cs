// Stand-in for the Unity engine: AudioClip and AudioSource. Sound plays nothing: a clip lasts no time, so only a looping source stays playing until stopped.
namespace UnityEngine {

	public sealed class AudioClip : Object {
		internal AudioClip() {
		}
	}

	public sealed class AudioSource : Behaviour {
		private bool _playing;

		public AudioClip clip { get; set; }
		public bool loop { get; set; }
		public float volume { get; set; } = 1;
		public float time { get; set; }
		public int priority { get; set; } = 128;
		public bool playOnAwake { get; set; } = true;

		public bool isPlaying {
			get { return _playing && loop && alive(clip); }
		}

		public void Play() {
			_playing = true;
		}

		public void Stop() {
			_playing = false;
		}
	}
}
