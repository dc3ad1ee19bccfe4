// Stand-in for the Google Play Games plug-in, a sign-in service: Activate makes it the platform that Social
// signs in to (stubs/Social.cs).
namespace GooglePlayGames {
	public class PlayGamesPlatform {
		public static bool DebugLogEnabled;

		public static PlayGamesPlatform Activate() {
			UnityEngine.Social.active = true;
			return new PlayGamesPlatform();
		}
	}
}

// The scripts name these namespaces in using lines only: each needs a type to exist.
namespace GooglePlayGames.BasicApi {
	internal class Placeholder {
	}
}

namespace GooglePlayGames.BasicApi.Multiplayer {
	internal class Placeholder {
	}
}
