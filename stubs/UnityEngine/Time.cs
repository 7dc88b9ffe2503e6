// Stand-in for the Unity engine: Time at a fixed 1/30 s a frame (time and realtimeSinceStartup are the start of the current frame), so runs repeat.
namespace UnityEngine {

	public sealed class Time {
		internal static int frame_count;

		public static float deltaTime {
			get { return 1f / 30; }
		}

		public static float time {
			get { return frame_count <= 1 ? 0 : (frame_count - 1) / 30f; }
		}

		public static float realtimeSinceStartup {
			get { return time; }
		}
	}
}
