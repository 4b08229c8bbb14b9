// Test helper: a fresh world, built as the example builds it, with its own save and social folders.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each instance points the engine's shared output and folders at itself, so only the most recently
/// constructed Play is live.
/// </summary>
public class Play
{
	public Scene Scene;
	public StringWriter Log = new StringWriter();
	public string SaveDir, SocialDir;

	public Play(GameData.Data save = null, GameData.Data cloud = null, int seed = 1, int stage = 0, int distance = 0, bool bossrun = false)
	{
		// All shared settings are put in place before Scene.Build, as Program.Main also does
		// before building the scene.
		Engine.Reset();
		Engine.Out = Log;
		// Fresh temporary folders keep one test's save and achievements away from the next; since
		// tests run one at a time, assigning the shared static paths is enough.
		SaveDir = Application.persistentDataPath = Temp();
		SocialDir = Social.folder = Temp();
		// A save or a cloud copy is written only when one is given, so passing neither gives a
		// first execution.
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
		// The file name matches the save name SocialSvc reads, so the game finds this file.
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

	/// <summary>
	/// Goes through the host's loop, so command lines are parsed and fed exactly as they would be
	/// from standard input.
	/// </summary>
	public void Run(int frames, params string[] input)
	{
		Program.Run(Scene, frames, input);
	}

	// runs frames until the condition holds; false when it never did
	public bool RunUntil(Func<bool> cond, int max = 3000)
	{
		// The condition is checked before each step and once more after the last, so at most max
		// frames run and a condition already true runs none.
		for(int i = 0; i < max; ++i) {
			if(cond()) return true;
			Engine.Step();
		}
		return cond();
	}

	// a player: turns at each corner (and jumps gaps and bonfires when asked) by keys, or by taps
	public bool Auto(Func<bool> until, int max = 3000, bool jump = false, bool taps = false)
	{
		int wait = 0;
		float last_ahead = 0f;
		var seen = new System.Collections.Generic.Dictionary<Shuriken, float>();
		for(int i = 0; i < max; ++i) {
			if(until()) return true;
			// After any input, wait blocks new input for ten frames, and input is only given while
			// running on the ground.
			if(--wait < 0 && Playing && Ninja._State == Ninja.STATE.RUN && Ninja.transform.position.y < 0.01f) {
				Vector3 pos = Ninja.transform.position, right = Ninja.transform.right;
				// The right vector gives the run direction, along x or along z; mid-turn neither
				// test holds, so no move is made.
				bool heading_right = Mathf.Abs(right.x) > 0.99f, heading_fwd = Mathf.Abs(right.z) > 0.99f;
				Wall cur = Rails.GetCurrentTile(), next = Rails.GetWallTile(Rails._CrntIdx + 1) ?? cur;
				Vector3 d = pos - cur.transform.position;
				// prog is how far the Ninja has moved past the current tile's position along the
				// run.
				float prog = heading_right ? d.x : d.z;
				Wall after = Rails.GetWallTile(Rails._CrntIdx + 2) ?? next;
				GameObject boss = Boss;
				Vector3 bd = boss != null ? boss.transform.position - pos : Vector3.zero;
				// ahead is the boss's distance along the run; aside is its squared distance off
				// that line.
				float ahead = Vector3.Dot(bd, right), aside = bd.sqrMagnitude - ahead * ahead;
				bool thrown = false;
				foreach(Shuriken t in Thrown) {
					Vector3 td = t.transform.position - pos;
					td.y = 0f;
					float ta = Vector3.Dot(td, right);
					// closing is how much nearer a thrown object came along the run since the last
					// frame; it counts as incoming when it lies on the Ninja's line (squared
					// offset under 0.2) and would arrive within 14 frames at that rate.
					float was, closing = seen.TryGetValue(t, out was) ? Mathf.Abs(was) - Mathf.Abs(ta) : 0f;
					seen[t] = ta;
					thrown |= closing > 0f && Mathf.Abs(ta) < 14f * closing && td.sqrMagnitude - ta * ta < 0.2f;
				}
				float last = last_ahead;
				last_ahead = ahead;
				// A turn is due when the next tile bends the other way and the Ninja is no more
				// than 0.15 short of the current tile's position.
				if((heading_right || heading_fwd) && next.is_right != heading_right && prog >= -0.15f) {
					// A tap at a quarter of the screen's width turns, and one at three quarters
					// jumps, as the keys A and L do.
					if(taps) Input.Tap(0.25f, 0.5f); else Input.PressKey(KeyCode.A);
					wait = 10;
				} else if(jump && (heading_right || heading_fwd) && ((prog >= 0.1f && (next.IsEmpty() || next.GetType() == Wall.TYPE.BONFIRE))
					|| thrown || (boss != null && Mathf.Abs(ahead) < 1.3f && Mathf.Abs(ahead) < Mathf.Abs(last) && aside < 0.1f && next.is_right == heading_right && after.is_right == heading_right))) {
					// A jump comes 0.1 past the tile position before a gap or bonfire, for an
					// incoming thrown object, or for a boss closing within 1.3 straight ahead on a
					// straight stretch.
					if(taps) Input.Tap(0.75f, 0.5f); else Input.PressKey(KeyCode.L);
					wait = 10;
				}
			}
			Engine.Step();
		}
		return until();
	}

	public GameObject Boss
	{
		get {
			// Reads the private _BossParam field of Rails by reflection, then its obj field; tests
			// treat null here as no boss being out.
			object bp = typeof(Rails).GetField("_BossParam", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Rails);
			return (GameObject)bp.GetType().GetField("obj").GetValue(bp);
		}
	}

	// what is thrown at the Ninja: the charms and shurikens in the world
	static System.Collections.Generic.IEnumerable<Shuriken> Thrown
	{
		get {
			// Reads Engine's private behaviour list by reflection and keeps only the active
			// Shurikens; ToArray copies them so that later changes to that list do not disturb the
			// caller's loop.
			var all = (System.Collections.Generic.List<Behaviour>)typeof(Engine).GetField("_Behaviours", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
			return all.OfType<Shuriken>().Where(t => t != null && t.gameObject.activeInHierarchy).ToArray();
		}
	}

	/// <summary>
	/// False before the world exists, as well as in any state other than PLAY.
	/// </summary>
	public bool Playing { get { return World._Instance != null && World._Instance._State == World.STATE.PLAY; } }
	public Ninja Ninja { get { return Scene.Ninja; } }
	public Rails Rails { get { return Scene.Rails; } }
	public World World { get { return Scene.World; } }
	public HUD HUD { get { return Scene.HUD; } }
}
