/*
 * Checks single rules, each on a fresh Play: start-stage distances and clamping, gap safety, the
 * save round trip, achievement retry, angle differences, boss damage and skill bits. Several tests
 * call game methods directly, or set Ninja and boss fields to force a situation rather than
 * playing up to it.
 */
using System.IO;
using UnityEngine;
using Xunit;

// the rules that the play rests on
public class RuleTests
{
	[Fact]
	public void StartStagesFollowTheStageTablesAndAreClamped()
	{
		Play p = new Play(Play.Save());
		Assert.True(p.RunUntil(() => p.Playing, 200));
		p.Rails.SetStartStage(2, 0);
		// Stage 2 starts after the first two stage lengths, 300 + 500.
		Assert.Equal(300 + 500, Ninja._Distance);
		p.Rails.SetStartStage(9, 0);
		// 9 clamps to the last stage, 5, whose start is the sum of the five lengths before it,
		// 4000.
		Assert.Equal(5, p.Rails._Stage);
		Assert.Equal(300 + 500 + 700 + 1000 + 1500, Ninja._Distance);
		// A negative stage clamps to 0, leaving only the distance given.
		p.Rails.SetStartStage(-1, 7);
		Assert.Equal(0, p.Rails._Stage);
		Assert.Equal(7, Ninja._Distance);

		Play boss = new Play(Play.Save(), bossrun: true);	// a boss run makes every stage 25 long
		Assert.True(boss.RunUntil(() => boss.Playing, 200));
		boss.Rails.SetStartStage(9, 0);
		// Clamped to stage 5 again, now at 5 × 25 = 125.
		Assert.Equal(5 * 25, Ninja._Distance);
	}

	[Fact]
	public void AGapIsSafeOnlyAtItsFarEdge()
	{
		Play p = new Play(Play.Save());
		Assert.True(p.RunUntil(() => p.Playing, 200));
		p.Run(5);
		Wall cur = p.Rails.GetCurrentTile(), next = p.Rails.GetNextTile();
		// c is half a unit above the current tile's position; dir runs toward the next tile and
		// side runs across it.
		Vector3 c = cur.transform.position + Vector3.up * 0.5f;
		Vector3 dir = next.is_right ? Vector3.right : Vector3.forward, side = next.is_right ? Vector3.forward : Vector3.right;
		Assert.True(p.Rails.IsCrntTileSafe(c));
		// Once the tile is a gap, only a point near its far edge, 0.48 toward the next tile,
		// counts as safe; at 0.45 the point is still over the hole, and the same 0.48 sideways is
		// not safe.
		cur.SetEmpty();
		Assert.False(p.Rails.IsCrntTileSafe(c));
		Assert.False(p.Rails.IsCrntTileSafe(c + dir * 0.45f));
		Assert.True(p.Rails.IsCrntTileSafe(c + dir * 0.48f));
		Assert.False(p.Rails.IsCrntTileSafe(c + side * 0.48f));
		Assert.False(p.Rails.IsCrntTileSafe(c + dir * 0.6f));	// off the tile
	}

	[Fact]
	public void TheSaveKeepsEveryFieldLocallyAndInTheCloud()
	{
		Play p = new Play();	// no save: a first execution
		Assert.False(SocialSvc.LoadGameData());
		Assert.True(SocialSvc._GameData.data.tutorial_enable);
		Assert.Equal(Rails._INITIAL_GOLD, SocialSvc._GameData.data.money);

		GameData.Data d = SocialSvc._GameData.data;
		d.record = 123; d.total_distance = 4567; d.play_num = 8; d.skill = 21; d.char_selection = 2;
		d.tutorial_enable = false; d.max_boss_encounter = 3; d.money = 999;
		// Signing in first makes SaveGameData also write the cloud copy, which CloudTest then
		// reads back for a byte-for-byte comparison.
		SocialSvc.Login(ok => Assert.True(ok));
		SocialSvc.SaveGameData();
		Assert.True(SocialSvc.LoadGameData());
		byte[] cloud = null;
		SocialSvc.CloudTest(bytes => cloud = bytes);
		Assert.Equal(SocialSvc._GameData.GetData(), cloud);
		GameData.Data l = SocialSvc._GameData.data;
		// The reloaded save is compared field by field with what was set, so every field set here
		// survives a save and a load.
		Assert.Equal(new object[] { 123u, 4567u, 8u, 21u, 2, false, 3u, 999u },
			new object[] { l.record, l.total_distance, l.play_num, l.skill, l.char_selection, l.tutorial_enable, l.max_boss_encounter, l.money });
	}

	/// <summary>
	/// Sign-in reports whatever authenticated is set to, which lets a test fake a failed sign-in
	/// and then a working one.
	/// </summary>
	class User : UnityEngine.SocialPlatforms.ILocalUser
	{
		public bool authenticated { get; set; }
		public void Authenticate(System.Action<bool> callback) { callback(authenticated); }
	}

	[Fact]
	public void AnAchievementThatFailedToReportIsReportedAgain()
	{
		Play p = new Play();
		UnityEngine.SocialPlatforms.ILocalUser was = Social.localUser;
		User user = new User();	// offline, or not signed in
		Social.localUser = user;
		// Init clears the slots, so a slot marked by an earlier test cannot make the report return
		// early.
		SocialSvc.Init();
		try {
			// The first report fails while the user is signed out and leaves the slot unmarked, so
			// the second is sent; index 1 reports ACHIEVEMENT_ID_2.
			SocialSvc.ReportAchievement(1);
			user.authenticated = true;
			SocialSvc.ReportAchievement(1);
		} finally {
			// Restores the shared user so that later tests sign in normally.
			Social.localUser = was;
		}
		Assert.Contains("ACHIEVEMENT_ID_2 reported=False", p.Log.ToString());
		Assert.Contains("ACHIEVEMENT_ID_2 reported=True", p.Log.ToString());
	}

	[Theory]
	[InlineData(350f, 0f, 10f)]
	[InlineData(0f, 270f, -90f)]
	[InlineData(10f, -90f, -100f)]
	[InlineData(90f, -90f, 180f)]	// (-180, 180]
	public void TheAngleDifferenceIsTheShortestSignedTurn(float from, float to, float diff)
	{
		// Compared to three decimals; for example, 350 to 0 gives +10 rather than -350, and an
		// exact half turn gives +180.
		Assert.Equal(diff, Globals.GetDiffAngle(from, to), 3);
	}

	[Fact]
	public void AStompFromADoubleJumpHurtsTwiceAndThrowsACoinOf10()
	{
		Play p = new Play(Play.Save(), bossrun: true);
		Assert.True(p.RunUntil(() => p.Playing, 200));
		Assert.True(p.Auto(() => p.Boss != null, 2000));
		uint money = SocialSvc._GameData.data.money;
		Stomp(p, true);
		// The gauge's x scale is the boss's share of HP left, 50 / 300, about 0.167, after the
		// double stomp.
		Assert.Equal(50f / 300f, p.HUD._HPGauge.localScale.x, 3);	// 300 - 2 x 125
		Assert.True(p.Auto(() => SocialSvc._GameData.data.money == money + 10, 200));	// the coin falls back to the Ninja
		// 90 frames, 1.5 s, pass between the two stomps.
		p.Run(90);
		// A single stomp takes the last 50, which is less than one 125 hit, so the gauge empties.
		Stomp(p, false);
		Assert.Equal(0f, p.HUD._HPGauge.localScale.x);
		Assert.True(p.Auto(() => p.Boss == null, 120));	// defeated
		// Defeating the boss moves Rails on to stage 1.
		Assert.Equal(1, p.Rails._Stage);
	}

	// the boss under the Ninja's feet as they come down
	static void Stomp(Play p, bool double_jumped)
	{
		// Sets the falling-jump and double-jump flags and puts the boss 0.95 below the Ninja, so
		// the next frame sees a stomp; the flags are then cleared so later frames run as usual.
		p.Ninja._JumpOnDown = true;
		p.Ninja._DoubleJumped = double_jumped;
		p.Boss.transform.position = p.Ninja.transform.position - new Vector3(0f, 0.95f, 0f);
		p.Run(1);
		p.Ninja._JumpOnDown = false;
		p.Ninja._DoubleJumped = false;
	}

	[Fact]
	public void TheSavedSkillBitsSwitchTheSkillsOn()
	{
		// A mask with two bits, each shifted by its skill's enum value, turns on exactly those two
		// skills.
		Play p = new Play(Play.Save(skill: (1u << (int)Ninja.SKILL.WATER_DROP) | (1u << (int)Ninja.SKILL.BALLOON)));
		p.Run(2);
		Assert.True(p.Ninja._Log.activeSelf);	// before the world, every skill
		Assert.True(p.RunUntil(() => p.Playing, 200));
		Assert.True(p.Ninja.HaveSkill(Ninja.SKILL.WATER_DROP) && p.Ninja._Basket.activeSelf);
		Assert.True(p.Ninja.HaveSkill(Ninja.SKILL.BALLOON) && p.Ninja._Balloon.gameObject.activeSelf);
		Assert.False(p.Ninja.HaveSkill(Ninja.SKILL.LOG_SHADOW) || p.Ninja._Log.activeSelf);
		Assert.False(p.Ninja.HaveSkill(Ninja.SKILL.NINDOG) || p.Ninja._Nindog.gameObject.activeSelf);
		// Disabling one skill clears only its own flag and hides its object; the other skill
		// stays.
		p.Ninja.DisableSkill(Ninja.SKILL.BALLOON);
		Assert.False(p.Ninja.HaveSkill(Ninja.SKILL.BALLOON) || p.Ninja._Balloon.gameObject.activeSelf);
		Assert.True(p.Ninja.HaveSkill(Ninja.SKILL.WATER_DROP));
	}
}
