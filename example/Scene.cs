// The host's part: what the scene and the prefabs would hold, built in code with blank placeholder art,
// every field that the scripts read wired as the inspector would.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Builds the scene in code and keeps handles to its main components, so the host can reach World,
/// Ninja, Rails and HUD and press buttons by name through Click.
/// </summary>
public class Scene
{
	public Preference Preference;
	public World World;
	public Ninja Ninja;
	public Rails Rails;
	public HUD HUD;
	// the inspector's OnClick wiring: a button's name, its object and its call
	public readonly Dictionary<string, (GameObject button, Action click)> Buttons = new Dictionary<string, (GameObject, Action)>();

	/// <summary>
	/// Parent of every prefab template. Build makes it inactive, so the templates stay out of play
	/// even after the scene root is switched on.
	/// </summary>
	GameObject _Prefabs;

	/// <summary>
	/// Creates a named object. The parent is set with worldPositionStays false, so the local
	/// transform stays at its default. A tag is set only when one is given.
	/// </summary>
	static GameObject Obj(string name, GameObject parent, string tag = null)
	{
		GameObject go = new GameObject(name);
		if(parent != null) go.transform.SetParent(parent.transform, false);
		if(tag != null) go.tag = tag;
		return go;
	}

	static BoxCollider Box(GameObject go, Vector3 center, Vector3 size)
	{
		BoxCollider c = go.AddComponent<BoxCollider>();
		c.center = center;
		c.size = size;
		return c;
	}

	static Text Label(string name, GameObject parent, string text = "")
	{
		Text t = Obj(name, parent).AddComponent<Text>();
		t.text = text;
		return t;
	}

	/// <summary>
	/// A placeholder clip that carries only its name, which is what the printed sound and music
	/// lines show.
	/// </summary>
	static AudioClip Clip(string name) { return new AudioClip(name); }

	/// <summary>
	/// Builds a template under _Prefabs. If called before Build sets _Prefabs, the parent would be
	/// null and the object would land at the top level.
	/// </summary>
	GameObject Prefab(string name, string tag = null) { return Obj(name, _Prefabs, tag); }

	/// <summary>
	/// A template whose copies remove themselves _Delay seconds after their Start, for example 0.5
	/// seconds for EfctLanding.
	/// </summary>
	GameObject Effect(string name, float delay)
	{
		GameObject go = Prefab(name);
		go.AddComponent<DelayDestroy>()._Delay = delay;
		return go;
	}

	static Animator Animated(GameObject go) { return go.AddComponent<Animator>(); }

	// a shuriken-like prefab: its collider and a child mesh
	T Thrown<T>(string name, string tag) where T : Shuriken, new()
	{
		GameObject go = Prefab(name, tag);
		Box(go, Vector3.zero, new Vector3(0.3f, 0.3f, 0.3f));
		T s = go.AddComponent<T>();
		// The mesh sits on a child named Mesh, not on the object that holds the collider.
		s._MeshFilter = Obj("Mesh", go).AddComponent<MeshFilter>();
		s._MeshFilter.sharedMesh = new Mesh();
		// The sound name comes from the lower-cased prefab name, so DaiShuriken gives
		// se_daishuriken.
		s._SE_Appear = Clip("se_" + name.ToLower());
		return s;
	}

	/// <summary>
	/// Acts like a tap on a visible button: an unknown name, or a button whose object is inactive
	/// in the hierarchy, is ignored. Retry, for instance, does nothing until World shows it at game
	/// over, because HUD.Awake hides it.
	/// </summary>
	public void Click(string name)
	{
		(GameObject button, Action click) b;
		if(Buttons.TryGetValue(name, out b) && b.button.activeInHierarchy) b.click();
	}

	/// <summary>
	/// Wires everything under an inactive root and switches the root on only at the end, so
	/// components find their fields already set. HUD.Awake, for example, reads _BossPanel and
	/// _BtnRetry, which BuildWorld assigns.
	/// </summary>
	public static Scene Build()
	{
		Scene s = new Scene();
		GameObject root = new GameObject("Scene");
		root.SetActive(false);
		s._Prefabs = Obj("Prefabs", root);
		// Deactivated separately so the templates stay off after the root is switched on.
		s._Prefabs.SetActive(false);

		// Preference, with the loading text and the cloud popup
		GameObject pref = Obj("Preference", root);
		Preference p = s.Preference = pref.AddComponent<Preference>();
		p._TxtLoading = Label("Loading", root, "loading...");
		p._TxtLoading.gameObject.SetActive(false);
		p._Spinner = Obj("Spinner", root);
		GameObject popup = Obj("PopupTop", root);
		// Hidden until PopupTop.On shows it. While it is hidden, Click ignores OK and Cancel,
		// because their labels are its children.
		popup.SetActive(false);
		p._PopupTop = popup.AddComponent<PopupTop>();
		p._PopupTop._TxtMessage = Label("Message", popup);
		p._PopupTop._TxtOK = Label("OK", popup);
		p._PopupTop._TxtCancel = Label("Cancel", popup);
		// The Cancel label doubles as the Cancel button, so On's only_ok hides the label and the
		// button together.
		p._PopupTop._BtnCancel = p._PopupTop._TxtCancel.gameObject;
		s.Buttons["OK"] = (p._PopupTop._TxtOK.gameObject, p._PopupTop.OnBtnOK);
		s.Buttons["Cancel"] = (p._PopupTop._BtnCancel, p._PopupTop.OnBtnCancel);
		p._UI_ButtonWrong = Clip("ui_button_wrong");
		p._BalloonPop = Clip("balloon_pop");
		p._LogShadow = Clip("log_shadow");
		p._BossAppear = Clip("boss_appear");
		p._EfctBurnFire = s.Effect("EfctBurnFire", 1f);
		p._EfctLanding = s.Effect("EfctLanding", 0.5f);
		DaiShuriken dai = s.Thrown<DaiShuriken>("DaiShuriken", "ShurikenDamage");
		// The reverse force is read from Preference's field at build time.
		dai._ReverseForce = p._Daishuriken_ReverseForce;
		p._DaiShuriken = dai.gameObject;
		// Tagged FireDamage. Miko is handed this same template further down.
		p._Charm = s.Thrown<Charm>("Charm", "FireDamage").gameObject;
		GameObject coin = s.Prefab("Coin", "Coin");
		coin.AddComponent<SphereCollider>().radius = 0.25f;
		Coin c = coin.AddComponent<Coin>();
		c._EfctGet = s.Effect("EfctCoinGet", 0.5f);
		c._SE = Clip("coin");
		c._VelY = 0.15f;	// a thrown coin rises about a tile and falls back to the Ninja
		p._Coin = coin;
		// There is a single skin, so index 0 is the only valid skin index.
		p._Skins = new NinjaSkin[] {
			new NinjaSkin { name_idx = LangPack.TYPE.SKIN_NINJA, body = new Mesh(), arm = new Mesh(), armL = new Mesh(), foot = new Mesh() },
		};

		// The Ninja is built first because BuildWorld hands the Ninja component to World.
		s.BuildNinja(root);
		s.BuildWorld(root);

		root.SetActive(true);
		return s;
	}

	void BuildNinja(GameObject root)
	{
		Preference p = Preference;
		GameObject go = Obj("Ninja", root);
		// The Ninja object is built inactive and stays so when the root is switched on. Preference
		// keeps it in _Ninja.
		go.SetActive(false);
		p._Ninja = go;
		go.AddComponent<Rigidbody>().isKinematic = true;
		Ninja n = Ninja = go.AddComponent<Ninja>();

		// Model/Body/Feet: the body collider two levels below, the feet three
		GameObject model = Obj("Model", go);
		n._Ani = Animated(model);
		// Events fire when the state's time passes 0.1 and 1.0. They go to the components on the
		// model, so NinjaAnimationEvent must sit on this same object.
		n._Ani.AddEvent("WaterDrop", 0.1f, "OnWaterDropStart");
		n._Ani.AddEvent("WaterDrop", 1.0f, "OnWaterDropEnd");
		model.AddComponent<NinjaAnimationEvent>()._Ninja = n;
		// Ashigaru reaches the Ninja with parent.parent from the Ninja-tagged Body and with
		// parent.parent.parent from the NinjaAttack Feet. Changing this nesting breaks that
		// lookup.
		GameObject body = Obj("Body", model, "Ninja");
		Box(body, new Vector3(0, 0.5f, 0), new Vector3(0.4f, 0.8f, 0.4f));
		Box(Obj("Feet", body, "NinjaAttack"), new Vector3(0, 0.1f, 0), new Vector3(0.3f, 0.2f, 0.3f));
		// Each of the five parts keeps the same index in _Parts and in _ModelRenderer.
		string[] parts = { "PartBody", "ArmR", "ArmL", "FootR", "FootL" };
		n._Parts = new MeshFilter[parts.Length];
		n._ModelRenderer = new Renderer[parts.Length];
		for(int i = 0; i < parts.Length; ++i) {
			GameObject part = Obj(parts[i], body);
			n._Parts[i] = part.AddComponent<MeshFilter>();
			n._ModelRenderer[i] = part.AddComponent<MeshRenderer>();
		}
		n._MatNormal = new Material();
		n._MatBurn = new Material();

		n._Trail = Obj("Trail", go).AddComponent<TrailRenderer>();
		n._Shuriken = Obj("Shuriken", go);
		n._Shuriken.AddComponent<MeshFilter>();
		n._Log = Obj("Log", go);
		n._EfctSmoke = Obj("EfctSmoke", go);
		n._EfctExclamation = Obj("EfctExclamation", go);
		Animated(n._EfctExclamation);
		n._EfctDblExclamation = Obj("EfctDblExclamation", go);
		Animated(n._EfctDblExclamation);
		n._EfctWaterDrop = Obj("EfctWaterDrop", go);
		// The new-record and NIN effects hang off their own roots outside the Ninja object, so
		// they are not switched off with it.
		n._EfctNewRecord = Obj("EfctNewRecord", Obj("NewRecordRoot", root));
		Animated(n._EfctNewRecord);
		n._EfctNIN = Obj("EfctNIN", Obj("NINRoot", root));
		n._EfctNIN.SetActive(false);
		n._Flag = Obj("Flag", go);
		n._Basket = Obj("Basket", go);
		n._Shadow = Obj("Shadow", go);
		n._Shadow.AddComponent<SpriteRenderer>();
		n._DebugText = Obj("DebugText", go);
		n._DebugText.AddComponent<TextMesh>();
		GameObject efctLog = Prefab("EfctLog");
		EfctLog el = efctLog.AddComponent<EfctLog>();
		el._ShurikenMeshFilter = Obj("Shuriken", efctLog).AddComponent<MeshFilter>();
		n._EfctLog = efctLog;
		n._SE_Jump = Clip("jump");
		n._SE_Swing = Clip("swing");
		n._SE_Coin = Clip("coin");
		n._SE_Burn = Clip("burn");
		n._SE_Shuriken = Clip("shuriken_hit");
		n._SE_Falling = Clip("falling");
		n._SE_Groggy = Clip("groggy");
		n._SE_NewRecord = Clip("new_record");
		n._SE_WaterDrop = Clip("water_drop");
		n._SE_LogShadow = Clip("log_shadow");
		n._SE_Balloon = Clip("balloon");

		// the balloon goes along with the Ninja; its line ends at the Ninja's hand
		GameObject hand = Obj("Hand", go);
		// The hand sits half a unit above the Ninja's origin. The Nindog also gets it as _NinHand.
		hand.transform.localPosition = new Vector3(0, 0.5f, 0);
		GameObject balloon = Obj("Balloon", go);
		balloon.AddComponent<Rigidbody>();
		balloon.AddComponent<MeshRenderer>();
		Animator ba = Animated(balloon);
		// OnBoom fires once the BalloonEnlarge state's time passes 2.0.
		ba.AddEvent("BalloonEnlarge", 2.0f, "OnBoom");
		Balloon b = n._Balloon = balloon.AddComponent<Balloon>();
		b._Line = Obj("BalloonLine", go);
		b._Line.AddComponent<LineRenderer>();
		b._LineEd = hand.transform;
		b._Ninja = n;
		b._EfctBoom = Effect("EfctBoom", 0.5f);

		GameObject dog = Obj("Nindog", go);
		// Starts inactive at local (-0.5, 0, 0.3). Both Preference and the Ninja hold it.
		dog.SetActive(false);
		dog.transform.localPosition = new Vector3(-0.5f, 0, 0.3f);
		p._NinDog = dog;
		n._Nindog = dog.transform;
		Nindog nd = dog.AddComponent<Nindog>();
		nd._NinHand = hand.transform;
		nd._Line = Obj("NindogLine", go).AddComponent<LineRenderer>();
		nd._Ani = Animated(dog);
		nd._SE = Clip("nindog_bite");
	}

	GameObject Tile(string name)
	{
		GameObject t = Prefab(name);
		t.AddComponent<MeshRenderer>();
		t.AddComponent<MeshFilter>().sharedMesh = new Mesh();
		return t;
	}

	/// <summary>
	/// A foot soldier template. Its collider spans from the feet to one unit up, and the Animator
	/// sits on the Model child, which Ashigaru drives through _Anim.
	/// </summary>
	GameObject Soldier(string name, Ashigaru.TYPE type)
	{
		GameObject go = Prefab(name);
		Box(go, new Vector3(0, 0.5f, 0), new Vector3(0.5f, 1f, 0.5f));
		Ashigaru a = go.AddComponent<Ashigaru>();
		a._Type = type;
		a._Anim = Animated(Obj("Model", go));
		a._SE_Die = Clip("ashigaru_die");
		return go;
	}

	/// <summary>
	/// A boss template with a body collider, a kinematic body, an animated Model whose
	/// AshigaruModel receives clip events, a Shadow, and an AttackCollider 0.45 ahead along x that
	/// reports to the boss.
	/// </summary>
	GameObject Boss<T>(string name, LangPack.TYPE name_idx, string clip, params AshigaruModel.ANIEVENT[] events) where T : Samurai, new()
	{
		GameObject go = Prefab(name);
		Box(go, new Vector3(0, 0.5f, 0), new Vector3(0.6f, 1f, 0.6f));
		go.AddComponent<Rigidbody>().isKinematic = true;
		GameObject model = Obj("Model", go);
		Animator ani = Animated(model);
		model.AddComponent<AshigaruModel>();
		// Events land at 0.3, 0.6, 0.9 and so on of the clip's state, in the order given. For Miko
		// this means CHARM_FIRE at 0.3, SHOOT at 0.6 and END_OF_ANI at 0.9.
		for(int i = 0; i < events.Length; ++i)
			ani.AddEvent(clip, 0.3f * (i + 1), "OnAniEvent", events[i]);
		GameObject shadow = Obj("Shadow", go);
		GameObject atk = Obj("AttackCollider", go);
		Box(atk, new Vector3(0.45f, 0.5f, 0), new Vector3(0.3f, 0.3f, 0.3f));
		T boss = go.AddComponent<T>();
		atk.AddComponent<SamuraiAttackCollider>()._Samurai = boss;
		boss._NameIDX = name_idx;
		boss._Anim = ani;
		boss._Shadow = shadow;
		boss._SE_Die = Clip("boss_die");
		return go;
	}

	void BuildWorld(GameObject root)
	{
		Preference p = Preference;
		GameObject things = Obj("WorldThings", root);
		// The world's objects start inactive. Preference holds them in _WorldThings.
		things.SetActive(false);
		p._WorldThings = things;

		GameObject cam = Obj("Camera", things);
		// World.Start takes the camera's offset from the Ninja at that moment, so this position
		// sets the follow distance. With the Ninja still at the origin, the offset is (-3, 4, -3).
		cam.transform.position = new Vector3(-3f, 4f, -3f);

		// HUD: distance, money, boss panel with its gauge, pause and retry
		GameObject hud = Obj("HUD", things);
		HUD h = HUD = hud.AddComponent<HUD>();
		h._TxtDistance = Label("Distance", hud);
		h._TxtMoney = Label("Money", hud);
		h._TxtDebug = Label("Debug", hud);
		h._BossPanel = Obj("BossPanel", hud);
		h._TxtBossName = Label("BossName", h._BossPanel);
		h._HPGauge = Obj("HPGauge", h._BossPanel).transform;
		h._BtnPause = Obj("Pause", hud);
		h._BtnRetry = Obj("Retry", hud);
		// Pause shows only when no tutorial runs, and Retry only after game over. Click ignores
		// them otherwise.
		Buttons["Pause"] = (h._BtnPause, h.OnBtnPause);
		Buttons["Retry"] = (h._BtnRetry, h.OnBtnRetry);

		GameObject setup = Obj("Setup", things);
		setup.AddComponent<Setup>()._BGM = setup.AddComponent<AudioSource>();

		// Tutorial and its UI: TapLeft and TapRight with an Animator child, the Popup with its Text second
		GameObject tut = Obj("Tutorial", things);
		Tutorial tutorial = tut.AddComponent<Tutorial>();
		GameObject ui = Obj("TutorialUI", things);
		ui.SetActive(false);
		TutorialUI tui = tutorial._UI = ui.AddComponent<TutorialUI>();
		tui.TapLeft = Obj("TapLeft", ui);
		Animated(Obj("Hand", tui.TapLeft));
		tui.TapRight = Obj("TapRight", ui);
		Animated(Obj("Hand", tui.TapRight));
		tui.Popup = Obj("Popup", ui);
		Animated(tui.Popup);
		Obj("Frame", tui.Popup);
		Label("Text", tui.Popup);
		// Tapping the left box releases the tutorial's wait with true, and the right box with
		// false.
		Buttons["TapLeft"] = (tui.TapLeft, () => tutorial.ReleaseTutorialEvent(true));
		Buttons["TapRight"] = (tui.TapRight, () => tutorial.ReleaseTutorialEvent(false));

		// the ground with its second map, the light, the sakura effect
		GameObject ground = Obj("Ground", things);
		ground.AddComponent<MeshRenderer>().sharedMaterial = new Material();
		Ground g = ground.AddComponent<Ground>();
		g._Camera = cam.transform;
		g._SecondMap = Obj("SecondMap", ground).AddComponent<MeshRenderer>();
		g._SecondMap.sharedMaterial = new Material();
		Light light = Obj("Light", things).AddComponent<Light>();

		GameObject rails = Obj("Rails", things);
		Rails r = Rails = rails.AddComponent<Rails>();
		r._FowardN = 10;	// the tutorial's events (Tutorial.EVT_OFST) expect ten tiles ahead
		r._Ground = ground;
		r._Light = light;
		r._SakuraEffect = Obj("Sakura", things);
		r._BossDefeat = Clip("boss_defeat");
		// Five themes, each with a straight tile and a corner tile. Theme 2 gets light color (1,
		// 0.8, 0.6) and a yaw of 0 degrees; theme 4 gets (1, 0.6, 0.2) and 30 degrees.
		r._Theme = new RailTheme[5];
		for(int i = 0; i < r._Theme.Length; ++i) {
			RailTheme t = r._Theme[i] = Obj("Theme" + i, rails).AddComponent<RailTheme>();
			t.Tiles = new GameObject[] { Tile("Tile" + i + "_Straight"), Tile("Tile" + i + "_Corner") };
			t.GroundTex = new Texture2D();
			// The fourth argument is true for even-numbered themes and false for odd ones.
			t.GroundParam = new Ground.Param(0.5f, 0.01f, -1.75f, i % 2 == 0, new Vector2(0.25f, 0.25f), 1f);
			t.LightColor = new Color(1f, 1f - i * 0.1f, 1f - i * 0.2f);
			t.LightRotation = new Vector3(50f, -30f + i * 15f, 0f);
		}

		// the wall and what stands on it
		GameObject wall = Prefab("Wall");
		Wall w = wall.AddComponent<Wall>();
		// Walls place copies of the same Coin template that Preference holds.
		w.PrefabCoin = p._Coin;
		// Bonfires carry the FireDamage tag, like the Charm.
		w.PrefabBonfire = Prefab("Bonfire", "FireDamage");
		Box(w.PrefabBonfire, new Vector3(0, 0.3f, 0), new Vector3(0.5f, 0.6f, 0.5f));
		w.PrefabBonfire.AddComponent<Attackable>();
		w.PrefabShuriken = Thrown<Shuriken>("Shuriken", "ShurikenDamage").gameObject;
		w.PrefabAshigaru = Soldier("Ashigaru", Ashigaru.TYPE.NORMAL);
		w.PrefabAshigaruSpear = Soldier("AshigaruSpear", Ashigaru.TYPE.SPEAR);
		w.PrefabIconJump = Prefab("IconJump");
		Obj("Sprite", w.PrefabIconJump).AddComponent<SpriteRenderer>();
		w.JumpDir2 = new Sprite();
		r._PrefabWall = wall;
		r._PrefabTextTile = Prefab("TextTile");
		Obj("Text", r._PrefabTextTile).AddComponent<TextMesh>();
		r._PrefabBestFlag = Prefab("BestFlag");

		// the bosses in Rails' BOSSIDX order
		AshigaruModel.ANIEVENT[] none = new AshigaruModel.ANIEVENT[0];
		GameObject miko = Boss<Miko>("Miko", LangPack.TYPE.BOSS_MIKO, "ShootCharm",
			AshigaruModel.ANIEVENT.CHARM_FIRE, AshigaruModel.ANIEVENT.SHOOT, AshigaruModel.ANIEVENT.END_OF_ANI);
		Miko mk = miko.GetComponent<Miko>();
		mk._Charm = p._Charm;
		mk._CharmFire = Obj("CharmFire", miko).AddComponent<ParticleSystem>();
		GameObject oni = Boss<OniNinja>("OniNinja", LangPack.TYPE.BOSS_ONININJA, "ShootDaiShuriken",
			AshigaruModel.ANIEVENT.SHOOT, AshigaruModel.ANIEVENT.END_OF_ANI);
		oni.GetComponent<OniNinja>()._ModelDaiShuriken = Obj("DaiShuriken", oni);
		r._PrefabBoss = new GameObject[] {
			Boss<Samurai>("Samurai", LangPack.TYPE.BOSS_SAMURAI, "SpearSwing", none),
			miko,
			oni,
			Boss<Benkei>("Benkei", LangPack.TYPE.BOSS_BENKEI, "AttackEarthquake",
				AshigaruModel.ANIEVENT.EARTHQUAKE, AshigaruModel.ANIEVENT.END_OF_ANI),
		};

		// World is built last because it takes the Ninja, Rails, camera and Tutorial created
		// above.
		GameObject world = Obj("World", things);
		World wd = World = world.AddComponent<World>();
		wd._Ninja = Ninja;
		wd._Rails = r;
		wd._Camera = cam.transform;
		wd._Tutorial = tutorial;
		wd._BGM_Run = Clip("bgm_run");
		wd._BGM_Boss = Clip("bgm_boss");
	}
}
