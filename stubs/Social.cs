// Stand-in for Unity's Social API as Google Play Games serves it, a sign-in service: Authenticate succeeds once
// PlayGamesPlatform.Activate has run; the achievements and scores reported are printed and kept in the file
// GooglePlayGames.txt in the current directory, as Google's servers keep them; the UIs print what was kept.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace UnityEngine {
	public static class Social {
		private const string path = "GooglePlayGames.txt";
		internal static bool active;
		public static LocalUser localUser = new LocalUser();

		public static void ReportProgress(string achievementID, double progress, Action<bool> callback) {
			Keep("achievement", achievementID, progress);
			callback(true);
		}

		public static void ReportScore(long score, string board, Action<bool> callback) {
			Keep("score", board, score);
			callback(true);
		}

		public static void ShowAchievementsUI() {
			Show("achievement");
		}

		public static void ShowLeaderboardUI() {
			Show("score");
		}

		private static void Keep(string kind, string id, double value) {
			string entry = id + " " + value.ToString(CultureInfo.InvariantCulture);
			Console.WriteLine(kind + " " + entry);
			KeptFile.Set(path, kind + " " + id, entry);
		}

		private static void Show(string kind) {
			IEnumerable<string> kept = KeptFile.Load(path).Where(pair => pair.Key.StartsWith(kind + " ")).Select(pair => pair.Value);
			Console.WriteLine(kind + "s shown: " + string.Join(", ", kept));
		}
	}

	public class LocalUser {
		public void Authenticate(Action<bool> callback) {
			callback(Social.active);
		}
	}
}
