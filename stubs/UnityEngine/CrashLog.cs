// Stand-in for the Unity engine: UnityEngine.CrashLog.CrashReporting (does nothing; there is no crash service).
namespace UnityEngine.CrashLog {

	public static class CrashReporting {
		public static void Init(string _app_id, string _version = "", string _id = "") {
		}
	}
}
