// Stand-in for Unity's social platform (sign-in and achievements), the platform's cloud save and the ad
// service. Sign-in signs in a local player; achievements and the cloud save are kept as files in the folder
// that the setting NINJA_SOCIAL_DIR names (Social.folder), so that the next start loads them.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine.SocialPlatforms;

namespace UnityEngine.SocialPlatforms
{
	public interface IAchievement
	{
		string id { get; set; }
		double percentCompleted { get; set; }
		bool completed { get; }
	}

	public interface ILocalUser
	{
		bool authenticated { get; }
		void Authenticate(Action<bool> callback);
	}

	// the platform's cloud save: one named byte blob a name
	public static class CloudSave
	{
		public static void Load(string name, Action<byte[]> callback) {
			string path = Path.Combine(Social.folder, name);
			callback(File.Exists(path) ? File.ReadAllBytes(path) : null);
		}
		public static void Save(string name, byte[] data) {
			Directory.CreateDirectory(Social.folder);
			File.WriteAllBytes(Path.Combine(Social.folder, name), data);
		}
	}
}

namespace UnityEngine.Advertisements
{
	// the ad service: only records that it was started
	public static class Advertisement
	{
		public static bool isInitialized { get; private set; }
		public static void Initialize(string gameId) { isInitialized = true; }
	}
}

namespace UnityEngine
{
	public static class Social
	{
		public static string folder = Environment.GetEnvironmentVariable("NINJA_SOCIAL_DIR") ?? "social";
		public static ILocalUser localUser = new LocalUser();

		class LocalUser : ILocalUser
		{
			public bool authenticated { get; private set; }
			public void Authenticate(Action<bool> callback) {
				authenticated = true;
				callback(true);
			}
		}

		class Achievement : IAchievement
		{
			public string id { get; set; }
			public double percentCompleted { get; set; }
			public bool completed { get { return percentCompleted >= 100.0; } }
		}

		static string AchievementFile { get { return Path.Combine(folder, "achievements.txt"); } }

		public static void LoadAchievements(Action<IAchievement[]> callback) {
			List<IAchievement> list = new List<IAchievement>();
			if (File.Exists(AchievementFile)) {
				foreach (string line in File.ReadAllLines(AchievementFile)) {
					string[] kv = line.Split(' ');
					list.Add(new Achievement { id = kv[0], percentCompleted = double.Parse(kv[1], CultureInfo.InvariantCulture) });
				}
			}
			callback(list.ToArray());
		}

		public static void ReportProgress(string id, double progress, Action<bool> callback) {
			if (!localUser.authenticated) { callback(false); return; }
			Dictionary<string, double> all = new Dictionary<string, double>();
			LoadAchievements(achvs => { foreach (IAchievement a in achvs) all[a.id] = a.percentCompleted; });
			all[id] = Math.Max(progress, all.TryGetValue(id, out double old) ? old : 0);
			Directory.CreateDirectory(folder);
			List<string> lines = new List<string>();
			foreach (var kv in all) lines.Add(kv.Key + " " + kv.Value.ToString(CultureInfo.InvariantCulture));
			File.WriteAllLines(AchievementFile, lines);
			callback(true);
		}
	}
}
