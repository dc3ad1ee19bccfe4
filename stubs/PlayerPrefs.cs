// Stand-in for Unity's PlayerPrefs: kept in the file PlayerPrefs.txt in the current directory, a "key<TAB>value"
// a line, so that they last from one run to the next, as on a phone.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UnityEngine {
	public static class PlayerPrefs {
		private const string path = "PlayerPrefs.txt";

		public static bool HasKey(string key) {
			return KeptFile.Load(path).ContainsKey(key);
		}

		public static string GetString(string key) {
			return KeptFile.Load(path).GetValueOrDefault(key, "");
		}

		public static void SetString(string key, string value) {
			KeptFile.Set(path, key, value);
		}

		public static float GetFloat(string key) {
			float.TryParse(GetString(key), NumberStyles.Float, CultureInfo.InvariantCulture, out float value);
			return value;
		}

		public static void SetFloat(string key, float value) {
			SetString(key, value.ToString(CultureInfo.InvariantCulture));
		}

		public static int GetInt(string key) {
			int.TryParse(GetString(key), out int value);
			return value;
		}

		public static void SetInt(string key, int value) {
			SetString(key, value.ToString());
		}
	}

	/// <summary>
	/// Every get reads the file and every set rewrites it, unlike Unity, which keeps prefs in
	/// memory and writes them on Save or at quit.
	/// </summary>
	internal static class KeptFile {
		public static Dictionary<string, string> Load(string path) {
			Dictionary<string, string> values = new Dictionary<string, string>();
			if(File.Exists(path)) {
				foreach(string line in File.ReadAllLines(path)) {
					string[] pair = line.Split('\t', 2);
					values[pair[0]] = pair[1];
				}
			}
			return values;
		}

		public static void Set(string path, string key, string value) {
			Dictionary<string, string> values = Load(path);
			values[key] = value;
			File.WriteAllLines(path, values.Select(pair => pair.Key + "\t" + pair.Value));
		}
	}
}
