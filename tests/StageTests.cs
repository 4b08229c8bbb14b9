/*
 * Each test starts a fresh Play, reaches the playing state and then drives it with Auto, key
 * presses or button clicks, checking outcomes through the printed log, HUD objects and the save
 * file. A seed together with a start in stage 5 gives a known first hazard, and a boss run makes
 * every stage short, so bosses come soon.
 */
using System.Linq;
using UnityEngine;
using Xunit;

// skills, bosses and stages, tutorial, themes, pause
public class StageTests
{
	[Theory]
	[InlineData(3, Ninja.SKILL.WATER_DROP, Ninja.STATE.WATERDROP, "sound: water_drop")]	// through a bonfire
	[InlineData(1, Ninja.SKILL.LOG_SHADOW, Ninja.STATE.LOGSHADOW, "sound: shuriken_hit")]	// through a shuriken
	[InlineData(22, Ninja.SKILL.LOG_SHADOW, Ninja.STATE.LOGSHADOW, "SetState=STUN")]	// through a foot soldier's attack
	[InlineData(5, Ninja.SKILL.BALLOON, Ninja.STATE.BALLOON, "sound: balloon_pop")]	// over a fall
	public void ASkillSavesTheNinjaOnce(int seed, Ninja.SKILL skill, Ninja.STATE saved, string cause)
	{
		// The save grants only the skill under test, its bit set at the skill's enum value.
		Play p = new Play(Play.Save(skill: 1u << (int)skill), seed: seed, stage: 5);
		Assert.True(p.RunUntil(() => p.Playing, 200));
		Assert.True(p.Ninja.HaveSkill(skill));
		// The state the skill gives comes first, then running again, showing that the skill took
		// the hit; afterwards the skill is used up and the logged forced DIE state never appears.
		Assert.True(p.Auto(() => p.Ninja._State == saved, 600));
		Assert.True(p.Auto(() => p.Ninja._State == Ninja.STATE.RUN, 300));
		Assert.Contains(cause, p.Log.ToString());
		Assert.DoesNotContain("SetState=DIE, FORCE=True", p.Log.ToString());
		Assert.False(p.Ninja.HaveSkill(skill));
		Assert.True(p.Playing);
	}

	[Fact]
	public void TheNindogFetchesCoins()
	{
		Play p = new Play(Play.Save(skill: 1u << (int)Ninja.SKILL.NINDOG));
		Assert.True(p.RunUntil(() => p.Playing, 200));
		Transform dog = p.Ninja._Nindog;
		Assert.True(dog.gameObject.activeSelf);
		// left is the dog's rotation when it leaves the hand, and bite is its last rotation before
		// it is held again; turned is set when the two differ.
		Quaternion left = Quaternion.identity, bite = Quaternion.identity;
		bool off = false, turned = false;
		Assert.True(p.Auto(() => {
			if(dog.parent == null) {	// off the hand: from where it leaves to where it bites
				if(!off) left = dog.rotation;
				bite = dog.rotation;
			} else if(off) {
				turned |= Mathf.Abs(Quaternion.Dot(left, bite)) < 0.999f;
			}
			off = dog.parent == null;
			return SocialSvc._GameData.data.money >= Rails._INITIAL_GOLD + 4;
		}));
		Assert.True(turned);	// it turns toward the coin on its way
		Assert.Contains("sound: nindog_bite", p.Log.ToString());
		// Each fetched coin adds two, so the money above the starting gold stays even.
		Assert.Equal(0u, (SocialSvc._GameData.data.money - Rails._INITIAL_GOLD) % 2);	// two a coin
	}

	[Fact]
	public void BossesComeAttackAndTheirDefeatStartsTheNextStage()
	{
		Play p = new Play(Play.Save(), bossrun: true);
		Assert.True(p.RunUntil(() => p.Playing, 200));
		// Boss names in the order a boss run brings them, compared with the HUD's name text.
		string[] names = { "Samurai", "Benkei", "Miko", "Oni Ninja" };
		bool hurt = false, thrown_back = false;
		// Each pass waits for a boss, plays until its defeat raises Rails._Stage to the pass
		// number, then checks the next stage's banner, the achievement numbered stage + 1 and the
		// saved max_boss_encounter.
		for(int stage = 1; stage <= 4; ++stage) {
			Assert.True(p.Auto(() => p.Boss != null, 2000, jump: true));
			Assert.True(p.HUD._BossPanel.activeSelf);
			Assert.Equal(names[stage - 1], p.HUD._TxtBossName.text);
			OniNinja oni = p.Boss.GetComponent<OniNinja>();
			Assert.True(p.Auto(() => {
				hurt |= p.HUD._HPGauge.localScale.x < 1f;
				thrown_back |= oni != null && !oni._ModelDaiShuriken.activeSelf;	// thrown: it comes back below
				return p.Rails._Stage == stage;
			}, 3000, jump: true));
			Assert.True(hurt);
			Assert.False(p.HUD._BossPanel.activeSelf);
			Assert.True(p.Auto(() => p.Log.ToString().Contains("Text: STAGE-" + (stage + 1)), 300, jump: true));
			Assert.Contains("ACHIEVEMENT_ID_" + (stage + 1) + " reported=True", p.Log.ToString());
			Assert.Equal((uint)stage, p.Saved().max_boss_encounter);
		}
		string log = p.Log.ToString();
		// The pattern requires one decimal per coordinate and a y of exactly 0.0 at the end of the
		// line.
		Assert.Matches(@"\] \(\d+\.\d, 0\.0, \d+\.\d\)\r?\n", log);	// Benkei's earthquake empties a tile there
		Assert.Contains("sound: se_charm", log);	// Miko's charm
		Assert.Contains("sound: se_daishuriken", log);
		Assert.True(thrown_back && p.Boss == null);
	}

	[Fact]
	public void StageFivesFirstMidBossComesAtFiveHundred()
	{
		// 499 into stage index 4 is one short of 500, so the first mid-boss is due almost at once.
		Play p = new Play(Play.Save(), stage: 4, distance: 499);
		Assert.True(p.RunUntil(() => p.Playing, 200));
		Assert.True(p.Auto(() => p.Boss != null, 300, jump: true));
		Assert.Equal("Benkei", p.HUD._TxtBossName.text);
	}

	[Fact]
	public void TheTutorialStopsAtEachStepUntilItsButtonIsClicked()
	{
		// No save, so the tutorial is on from the start.
		Play p = new Play();
		Assert.True(p.RunUntil(() => p.Playing, 200));
		Assert.True(Tutorial._Enable);
		Assert.False(p.HUD._BtnPause.activeSelf);
		TutorialUI ui = p.World._Tutorial._UI;
		// Eleven steps, 0 to 10; each shows its message TUT0 + step and keeps the Ninja at speed 0
		// for 30 frames until the tap button shown is clicked.
		for(int step = 0; step <= 10; ++step) {
			Assert.True(p.RunUntil(() => ui.TapLeft.activeInHierarchy || ui.TapRight.activeInHierarchy, 600));
			p.Run(30);
			Assert.True(0f == p.Ninja._Speed, "step " + step);	// it waits for the tap
			Assert.Contains(LangPack.Get(LangPack.TYPE.TUT0 + step), p.Log.ToString());
			p.Scene.Click(ui.TapLeft.activeInHierarchy ? "TapLeft" : "TapRight");
			p.Run(2);
		}
		Assert.False(Tutorial._Enable);
		Assert.False(p.Saved().tutorial_enable);
		Assert.True(p.HUD._BtnPause.activeSelf);
		Assert.Contains("ACHIEVEMENT_ID_1 reported=True", p.Log.ToString());
		Assert.True(p.Playing);
	}

	[Fact]
	public void ThemesFadeAndMStepsThroughAllFive()
	{
		Play p = new Play(Play.Save());
		Assert.True(p.RunUntil(() => p.Playing, 200));
		Material ground = p.Rails._Ground.GetComponent<MeshRenderer>().sharedMaterial;
		Quaternion light = p.Rails._Light.transform.rotation;
		for(int theme = 1; theme <= 5; ++theme) {
			// M moves to the next theme; two frames take the key in, and 30 more go into the fade.
			Input.PressKey(KeyCode.M);
			p.Run(2);
			p.Run(30);
			Assert.True(ground.GetFloat("_Fade") < 1f);	// fading out
			Assert.True(p.Auto(() => ground.GetFloat("_Fade") == 1f, 300));	// faded in again
			// Only the third press reaches the theme with the sakura effect; the fifth gives 5 % 5
			// = 0, not 3.
			Assert.Equal(theme % 5 == 3, p.Rails._SakuraEffect.activeSelf);
		}
		Assert.NotEqual(light.eulerAngles, p.Rails._Light.transform.rotation.eulerAngles);
		// No exception may reach the log during any of the five fades.
		Assert.DoesNotContain("Exception", p.Log.ToString());
	}

	[Fact]
	public void PauseStopsTheNinjaTheTilesAndTheClock()
	{
		Play p = new Play(Play.Save());
		Assert.True(p.RunUntil(() => p.Playing, 200));
		p.Run(60);
		// Pause comes after 60 frames of play; the L press five frames into the pause checks that
		// a jump is ignored while paused.
		p.Scene.Click("Pause");
		Vector3 pos = p.Ninja.transform.position;
		float time = Time.time;
		int tiles = p.Rails.GetComponentsInChildren<Wall>().Length;
		p.Run(120, (Engine.Frame + 5) + " L");
		Assert.Equal(pos, p.Ninja.transform.position);
		Assert.Equal(time, Time.time);
		Assert.Equal(tiles, p.Rails.GetComponentsInChildren<Wall>().Length);
		// A second click resumes, and ten frames later the Ninja has moved on along x and the
		// clock runs again.
		p.Scene.Click("Pause");
		p.Run(10);
		Assert.True(p.Ninja.transform.position.x > pos.x);
		Assert.True(Time.time > time);
	}
}
