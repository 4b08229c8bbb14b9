// Test helper: a fresh world, built as the example builds it, with its own save and social folders.
using System;
using System.IO;
using UnityEngine;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

public class Play
{
	public Scene Scene;
	public StringWriter Log = new StringWriter();
	public string SaveDir, SocialDir;

	public Play(GameData.Data save = null, GameData.Data cloud = null, int seed = 1, int stage = 0, int distance = 0, bool bossrun = false)
	{
		Engine.Reset();
		Engine.Out = Log;
		SaveDir = Application.persistentDataPath = Temp();
		SocialDir = Social.folder = Temp();
		if(save != null) Write(SaveDir, save);
		if(cloud != null) Write(SocialDir, cloud);
		UnityEngine.Random.InitState(seed);
		Preference.StartStage = stage;
		Preference.StartDistance = distance;
		Preference.BossRun = bossrun;
		Scene = Scene.Build();
	}

	static string Temp()
	{
		string dir = Path.Combine(Path.GetTempPath(), "ninja-test-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(dir);
		return dir;
	}

	static void Write(string dir, GameData.Data data)
	{
		GameData gd = new GameData();
		gd.data = data;
		File.WriteAllBytes(Path.Combine(dir, "gamedata.bin"), gd.GetData());
	}

	// a save with the tutorial done
	public static GameData.Data Save(uint skill = 0, uint record = 0)
	{
		return new GameData.Data { tutorial_enable = false, skill = skill, record = record };
	}

	public GameData.Data Saved()
	{
		GameData gd = new GameData();
		gd.SetData(File.ReadAllBytes(Path.Combine(SaveDir, "gamedata.bin")));
		return gd.data;
	}

	public void Run(int frames, params string[] input)
	{
		Program.Run(Scene, frames, input);
	}

	// runs frames until the condition holds; false when it never did
	public bool RunUntil(Func<bool> cond, int max = 3000)
	{
		for(int i = 0; i < max; ++i) {
			if(cond()) return true;
			Engine.Step();
		}
		return cond();
	}

	public bool Playing { get { return World._Instance != null && World._Instance._State == World.STATE.PLAY; } }
	public Ninja Ninja { get { return Scene.Ninja; } }
	public Rails Rails { get { return Scene.Rails; } }
}
