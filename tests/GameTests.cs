/*
 * End-to-end tests that build the whole scene through Play, run it frame by frame and check the
 * printed log, the shared static state and the save file on disk. Most tests wait with RunUntil
 * for the world to reach play, then drive the Ninja with Play.Auto, which turns and jumps on its
 * own, until a condition holds or a frame limit runs out.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class GameTests
{
	[Fact]
	public void BootLoadsTheSaveSignsInAndStartsTheWorld()
	{
		// A save with the tutorial done and a record of 3, so the boot loads it rather than
		// treating the start as a first execution.
		Play p = new Play(Play.Save(record: 3));
		// Marks ACHIEVEMENT_ID_3 complete before boot; the check on slot 2 below relies on slot
		// indices being one below the ids.
		File.WriteAllText(Path.Combine(p.SocialDir, "achievements.txt"), "ACHIEVEMENT_ID_3 100\n");
		p.Run(1);
		Assert.Contains("Loading: loading...", p.Log.ToString());
		Assert.Equal(1280, Screen.width);
		Assert.True(p.RunUntil(() => p.Playing, 200));
		// At 60 frames a second, 0.5 s plus 2 s is 150 frames; the range leaves up to five frames
		// of slack.
		Assert.InRange(Engine.Frame, 150, 155);	// 0.5 s to sign in, the world 2 s later
		Assert.False(p.Scene.Preference._TxtLoading.gameObject.activeSelf);
		Assert.False(Preference.IsFirstExecution);
		Assert.Equal(3u, SocialSvc._GameData.data.record);
		Assert.Equal(2, SocialSvc._AchvState[2]);
		Assert.Equal("OK", LangPack.Get(LangPack.TYPE.BTN_OK));
	}

	[Theory]
	[InlineData(true)]
	[InlineData(false)]
	public void CloudSaveIsOfferedOnAFirstExecution(bool ok)
	{
		// No local save but a cloud copy, so the boot asks whether to take the cloud data before
		// the world is shown.
		Play p = new Play(cloud: new GameData.Data { record = 40, money = 77, skill = 4, tutorial_enable = false });
		Assert.True(p.RunUntil(() => p.Scene.Preference._PopupTop.gameObject.activeSelf, 100));
		Assert.Contains("Message: " + LangPack.Get(LangPack.TYPE.CLOUDDATA_EXIST), p.Log.ToString());
		Assert.False(p.Scene.Preference._WorldThings.activeSelf);
		// OK takes the cloud record, money and finished tutorial; Cancel keeps a fresh save, so
		// the tutorial stays on and the money is the starting gold.
		p.Scene.Click(ok ? "OK" : "Cancel");
		Assert.True(p.RunUntil(() => p.Playing, 200));
		Assert.Equal(ok ? 40u : 0u, SocialSvc._GameData.data.record);
		Assert.Equal(!ok, SocialSvc._GameData.data.tutorial_enable);
		// In the OK case the money taken from the cloud must also have been written back to the
		// local save file.
		if(ok)
			Assert.Equal(77u, p.Saved().money);
		else
			Assert.Equal(Rails._INITIAL_GOLD, SocialSvc._GameData.data.money);
	}

	[Fact]
	public void RunMakesTilesAheadDropsThemBehindAndSpeedsUpEvery30()
	{
		Play p = new Play(Play.Save());
		Assert.True(p.RunUntil(() => p.Playing, 200));
		float speed = 0f;
		// The speed is sampled while the distance is 29 and compared once it reaches 31, so the
		// step up at 30 falls between the two readings.
		Assert.True(p.Auto(() => { if(Ninja._Distance == 29) speed = p.Ninja._Speed; return Ninja._Distance >= 31; }));
		Assert.True(p.Ninja._Speed > speed);
		Assert.Contains("Distance: 31", p.Log.ToString());
		Wall[] walls = p.Rails.GetComponentsInChildren<Wall>();
		ulong seq = p.Rails.GetCurrentTileSeq();
		// Tiles reach at least five past the current one, and none more than six behind it are
		// kept.
		Assert.True(walls.Max(w => w.seq) >= seq + 5);
		Assert.True(walls.Min(w => w.seq) >= seq - 6);
		Assert.All(walls, w => Assert.Equal(Wall.TYPE.NORMAL, w.GetType()));	// no hazard before 75 in stage 1
	}

	[Fact]
	public void TurnsAndJumpsByKeysAndTaps()
	{
		Play p = new Play(Play.Save(), distance: 75);
		Assert.True(p.RunUntil(() => p.Playing, 200));
		int gaps = 0;
		// Counts frames spent in the air above a gap tile, which shows both that gaps appear from
		// 75 on and that taps jump over them.
		Assert.True(p.Auto(() => { if(p.Rails.GetCurrentTile().IsEmpty() && p.Ninja.transform.position.y > 0.1f) ++gaps; return Ninja._Distance >= 100; }, 3000, jump: true, taps: true));
		Assert.True(gaps > 0);
		Assert.All(p.Rails.GetComponentsInChildren<Wall>(), w => Assert.True(w.IsEmpty() || w.GetType() == Wall.TYPE.NORMAL));	// only gaps from 75 in stage 1

		// a tap in the top fifth does nothing; a jump, then one more in the air, then no more
		Assert.True(p.Auto(() => p.Ninja.transform.position.y == 0f && Ninja._Distance >= 101, 100, jump: true));
		// Input.Tap scales 0.9 by the screen height; touch positions count up from the bottom, so
		// this point lies in the top fifth.
		Input.Tap(0.75f, 0.9f);
		p.Run(2);
		Assert.Equal(0f, p.Ninja.transform.position.y);
		// A command line names the frame it acts on; Program.Run feeds the commands for
		// Engine.Frame + 1 just before stepping, so this press lands on the very next frame.
		p.Run(1, (Engine.Frame + 1) + " L");
		p.Run(10);
		// The height ten frames after the first jump is the baseline that the second jump must
		// beat.
		float y = p.Ninja.transform.position.y;
		p.Run(1, (Engine.Frame + 1) + " L");
		Assert.True(p.Ninja._DoubleJumped);
		p.Run(10);
		Assert.True(p.Ninja.transform.position.y > y);
	}

	/// <summary>
	/// Each seed, with a start in stage 5, fixes which hazard the Ninja meets first; the run must
	/// end in DIE with the first sound logged and never the second.
	/// </summary>
	[Theory]
	[InlineData(5, "falling", "groggy")]	// a gap
	[InlineData(3, "burn", "se_charm")]	// a bonfire
	[InlineData(1, "shuriken_hit", "se_daishuriken")]	// a shuriken
	[InlineData(2, "burn", "se_shuriken")]	// a charm
	[InlineData(9, "shuriken_hit", "se_shuriken")]	// a dai-shuriken
	[InlineData(22, "groggy", "burn")]	// a foot soldier: stun, then fall
	public void EachHazardEndsTheRun(int seed, string death, string not)
	{
		Play p = new Play(Play.Save(), seed: seed, stage: 5);
		Assert.True(p.RunUntil(() => p.Playing, 200));
		Assert.True(p.Auto(() => World._Instance._State == World.STATE.GAMEOVER, 600));
		Assert.Equal(Ninja.STATE.DIE, p.Ninja._State);
		Assert.Contains("sound: " + death, p.Log.ToString());
		Assert.DoesNotContain("sound: " + not, p.Log.ToString());
	}

	[Fact]
	public void AStompSquashesAFootSoldier()
	{
		Play p = new Play(Play.Save(), seed: 22, stage: 5);
		Assert.True(p.RunUntil(() => p.Playing, 200));
		// With seed 22 the jump key goes in at frame 219; the soldier's death sound and the Ninja
		// still running show the jump came down on the soldier.
		p.Auto(() => Engine.Frame >= 219);
		Input.PressKey(KeyCode.L);
		p.Auto(() => Engine.Frame >= 300);
		Assert.Contains("sound: ashigaru_die", p.Log.ToString());
		Assert.Equal(Ninja.STATE.RUN, p.Ninja._State);
	}

	/// <summary>
	/// Counts OnSeen calls; the test hooks OnSeen to the DblExclam animation of the warning effect
	/// to see that it played.
	/// </summary>
	class Seen : MonoBehaviour { public int _Count; void OnSeen() { ++_Count; } }

	[Fact]
	public void ADoubleShurikenIsWarnedByTheDoubleExclamation()
	{
		Play p = new Play(Play.Save(), seed: 8, stage: 5);
		GameObject dbl = p.Ninja._EfctDblExclamation;
		Seen seen = dbl.AddComponent<Seen>();
		dbl.GetComponent<Animator>().AddEvent("DblExclam", 0f, "OnSeen");
		Assert.True(p.RunUntil(() => p.Playing, 200));
		Assert.True(p.Auto(() => seen._Count > 0, 300, jump: true));
	}

	[Fact]
	public void GameOverSavesTheRecordAndRetryStartsAgain()
	{
		// A record of 10 makes the new-record flag and effect appear once the distance reaches it.
		Play p = new Play(Play.Save(record: 10));
		Assert.True(p.RunUntil(() => p.Playing, 200));
		Assert.True(p.Auto(() => Ninja._Distance >= 10));
		p.Run(2);
		Assert.True(p.Ninja._Flag.activeSelf);
		Assert.True(p.Ninja._EfctNewRecord.activeSelf);
		Assert.Contains("sound: new_record", p.Log.ToString());
		Assert.True(p.Auto(() => Ninja._Distance >= 12));
		// RunUntil gives no input, so the Ninja misses the next corner and the run ends.
		Assert.True(p.RunUntil(() => World._Instance._State == World.STATE.GAMEOVER, 300));	// no turn taken
		int dist = Ninja._Distance;
		GameData.Data saved = p.Saved();
		// With a single play, the total distance equals the distance of that one run.
		Assert.Equal((uint)dist, saved.record);
		Assert.Equal(1u, saved.play_num);
		Assert.Equal((uint)dist, saved.total_distance);
		p.Run(120);
		Assert.Contains(p.Rails.GetComponentsInChildren<Wall>(), w => w.transform.position.y < -1f);	// the tiles crumble

		// Retry restarts at distance 0, and the saved best must show as a flag on some tile of the
		// new run.
		p.Scene.Click("Retry");
		Assert.True(p.Playing);
		Assert.Equal(0, Ninja._Distance);
		Assert.True(p.Auto(() => p.Rails.GetComponentsInChildren<Wall>().Any(w => w.bestflag != null), 1500));
	}

	[Fact]
	public void CoinsRaiseTheMoneyAndAreSaved()
	{
		Play p = new Play(Play.Save());
		Assert.True(p.RunUntil(() => p.Playing, 200));
		// Two coins above the starting gold must show on the HUD and must already be in the save
		// file.
		Assert.True(p.Auto(() => SocialSvc._GameData.data.money >= Rails._INITIAL_GOLD + 2));
		Assert.Contains("Money: " + (Rails._INITIAL_GOLD + 2), p.Log.ToString());
		Assert.Equal(Rails._INITIAL_GOLD + 2, p.Saved().money);
	}

	[Fact]
	public void StartOptionsStartInThatStageAtThatDistance()
	{
		// Stage 3 at distance 10 starts at 1510: the lengths of stages 0 to 2, 300 + 500 + 700,
		// plus the 10.
		Play p = new Play(Play.Save(), stage: 3, distance: 10);
		Assert.True(p.RunUntil(() => p.Playing, 200));
		Assert.Equal(1510, Ninja._Distance);
		Assert.Equal(3, p.Rails._Stage);
		Assert.Contains("Distance: 1510", p.Log.ToString());
		Assert.True(p.Rails._SakuraEffect.activeSelf);	// the theme of stage 4
	}
}
