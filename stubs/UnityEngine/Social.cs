// Stand-in for the Unity engine: Social.localUser (never signed in), UnityEngine.SocialPlatforms.ILocalUser and the empty UnityEngine.SceneManagement namespace.
namespace UnityEngine {

	public static class Social {
		private sealed class LocalUser : SocialPlatforms.ILocalUser {
			public bool authenticated {
				// Always false, and the stub has no Authenticate, so the user can never sign in,
				// unlike Unity.
				get { return false; }
			}
		}

		public static SocialPlatforms.ILocalUser localUser { get; } = new LocalUser();
	}
}

namespace UnityEngine.SocialPlatforms {

	public interface ILocalUser {
		bool authenticated { get; }
	}
}

namespace UnityEngine.SceneManagement {
}
