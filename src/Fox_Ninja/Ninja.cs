/*
 * Drives a player character that runs along rail tiles, turns, jumps and reacts to hazards through
 * a small state machine. Each FixedUpdate eases the rotation, then moves the character against the
 * rail's base height, then runs the per-state logic, and that order matters because state logic
 * reads the ground flags the move step just set. SetState handles every transition, and a death
 * reason can be turned into a rescue state (balloon, water drop, log shadow) when the matching
 * skill bit is set. The balloon and log-shadow skills are cleared once their rescue ends. Speed is
 * stashed with PushSpeed and restored with PopSpeed around passive states, and Reset, run from
 * Start, rebuilds speed, skills, skin and effects for a new run.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Ninja : MonoBehaviour
{
	/// <summary>
	/// Static, so it is shared by every instance; Reset puts it back to zero.
	/// </summary>
	static public ulong CrntWallSeq = 0;

	public Animator	_Ani;
	public TrailRenderer _Trail;
	public Renderer[] _ModelRenderer;
	public GameObject _Shuriken;
	public GameObject _Log;
	public GameObject _EfctSmoke;
	public GameObject _EfctExclamation;
	public GameObject _EfctDblExclamation;
	public GameObject _EfctNewRecord;
	public GameObject _EfctNIN;
	public GameObject _EfctWaterDrop;
	public GameObject _EfctLog;
	public GameObject _Flag;
	public AudioClip _SE_Jump;
	public AudioClip _SE_Swing;
	public AudioClip _SE_Coin;
	public AudioClip _SE_Burn;
	public AudioClip _SE_Shuriken;
	public AudioClip _SE_Falling;
	public AudioClip _SE_Groggy;
	public AudioClip _SE_NewRecord;
	public AudioClip _SE_WaterDrop;
	public AudioClip _SE_LogShadow;
	public AudioClip _SE_Balloon;

	public Material _MatNormal;
	public Material _MatBurn;

	public Balloon _Balloon;
	public GameObject _Basket;
	public Transform _Nindog;
	public GameObject _DebugText;

	[HideInInspector] public bool _DisableInput		= false;

	Vector2	_TouchBegin		= Vector2.zero;
	float	_SwipeThr		= 0.05f;

	public GameObject	_Shadow;

	/// <summary>
	/// Upper end of the starting-speed blend in Reset; a fully experienced player starts at this
	/// speed.
	/// </summary>
	[HideInInspector] public float _StartSpeed	= 0.049f;
	/// <summary>
	/// Lower end of the same blend, used for a player with no record, distance or plays.
	/// </summary>
	float	_NewbieSpeed	= 0.045f;
	/// <summary>
	/// Distance moved along transform.right per fixed step. Stun and rescue states overwrite it or
	/// zero it.
	/// </summary>
	[HideInInspector] public float _Speed		= 0.0475f; // ~ 0.05
	/// <summary>
	/// Highest speed reached this run. Only the debug text reads it.
	/// </summary>
	float	_MaxSpeed		= 0.0475f;
	/// <summary>
	/// Single slot written by PushSpeed and read back by PopSpeed.
	/// </summary>
	float	_SavedSpeed		= 0.0475f;
	float	_JumpForce;
	/// <summary>
	/// Baseline that OnThemeUpdate scales the speed gain from.
	/// </summary>
	float	_ThemeStartSpeed = 0.0475f;

	/// <summary>
	/// Subtracted from the vertical velocity each fixed step while airborne. GetJumpVy and several
	/// states replace it.
	/// </summary>
	float	_Gravity		= 0.025f;

	/// <summary>
	/// Recomputed on every UpdatePosition. It is true only when the character sits exactly at the
	/// rail base height.
	/// </summary>
	bool	_OnGround		= true;
	/// <summary>
	/// True only on the step where the character was pushed back up to base height, which is what
	/// triggers DoLanding.
	/// </summary>
	bool	_OnLanding		= false;
	bool	_TileUpdated	= false;

	[HideInInspector] public bool _DisableMove	= false;
	[HideInInspector] public bool _DoubleJumped	= false;

	/// <summary>
	/// Counts every tile crossed. OnSpeedUp reads it, so speed keeps rising even while _Distance is
	/// frozen.
	/// </summary>
	uint	_InternalDistance	= 0; // 벽 넘어온 갯수
	/// <summary>
	/// Shown on the HUD and compared with the stored record. It only grows while _DisableDistance
	/// is false.
	/// </summary>
	public static int _Distance = 0; // 자기가 최고 몇 번째 벽을 넘어선지

	public enum DIRECTION
	{
		RIGHT = 0,
		FORWARD = 1,
	}
	DIRECTION	_DIR;

	[HideInInspector] public float _RotStep			= 0.25f;
	float	_RotTgDeg;

	public bool _DisableRun	= false;

	[HideInInspector] public float _JumpWidth				= 1.5f;
	float	_SpeedStepPerDist	= 0.0004f;
	[HideInInspector] public int _AttackPoint			= 125;
	
	public enum PART
	{
		BODY = 0,
		ARM_R = 1,
		ARM_L = 2,
		FOOT_R = 3,
		FOOT_L = 4,
	}
	public MeshFilter[]	_Parts;

	[HideInInspector] public int _SkinIDX	= 0;

	public enum STATE
	{
		NONE = 0,
		RUN = 1,
		STUN = 2,
		WATERDROP = 3,
		BALLOON = 4,
		LOGSHADOW = 5,
		DIE = 6,
		END = 7,
	}
	[HideInInspector] public STATE _State;
	/// <summary>
	/// Set by stun, rescue and death states. It blocks DoJump and any SetState call that is not
	/// forced.
	/// </summary>
	bool	_PassiveState	= false;
	int _StateTick		= 0;
	float	_StateStTime	= 0f;
	Vector3	_StateStPos		= Vector3.zero;

	enum DYING_REASON
	{
		FALLING = 0,
		STUN_FALLING = 1,
		BURN = 2,
		SHURIKEN = 3,
	}
	DYING_REASON	_DieReason;
	struct DYING_DATA
	{
		public DYING_REASON	reason;
		public object		data;

		public DYING_DATA(DYING_REASON _reason, object _data)
		{
			reason		= _reason;
			data		= _data;
		}
	}

	[HideInInspector] public bool _DisableDistance = false;


	// STUN
	[HideInInspector] public bool _JumpOnDown	= false;
	public struct STUN_DATA
	{
		public float deg;
		public Transform src_tr;
		public STUN_DATA(float _deg, Transform _src_tr)
		{
			deg = _deg;
			src_tr = _src_tr;
		}
	}

	// BALLOON
	bool	_BalloonBoom	= false;

	// NIN
	int _NIN		= 0;

	// LOG SHADOW
	struct LOGSHADOW_DATA
	{
		public Vector3	tg_pos;
		int				type;
		public MeshFilter mesh_filter;
		public LOGSHADOW_DATA(Vector3 _tg_pos, int _type, MeshFilter _mesh_filter)
		{
			tg_pos			= _tg_pos;
			type			= _type;
			mesh_filter		= _mesh_filter;
		}
	}
	Vector3 _LogShadowTgPos;
	float	_StunForce;

	// SKILL
	public enum SKILL
	{
		DOUBLE_JUMP = 0,
		WATER_DROP = 1,
		LOG_SHADOW = 2,
		BALLOON = 3,
		NINDOG = 4,
		INSANE = 5,
		END = 6,
	}
	/// <summary>
	/// One bit per SKILL value at position (int)skill; for example BALLOON is 1 &lt;&lt; 3 = 8.
	/// </summary>
	uint	_SkillFlag		= 0;

	Transform _LogShadowTg;

	void Awake()
	{
		_EfctNewRecord.SetActive(false);
		_DebugText.SetActive(false);
	}

	void Start()
	{
		Reset();
	}

	public void Reset()
	{
		CrntWallSeq = 0;

		// 시작방향 조정
		SetDirection(DIRECTION.RIGHT);

		// Forced, so the reset happens even when the state is already RUN or a passive state is
		// still set from the last run.
		SetState(STATE.RUN, 0, true);

		transform.position = Vector3.zero;
		transform.eulerAngles = new Vector3(0, 0, 0);

		if(_Trail != null)
			StartCoroutine(ResetTrail());

		
		// 모델 메터리얼 처리
		SetModelMat(_MatNormal);

		_EfctSmoke.SetActive(false);
		_EfctWaterDrop.SetActive(false);
		_Shuriken.SetActive(false);

		_Flag.SetActive(false);

		_Distance = 0;
		_InternalDistance = 0;

		// newbie speed
		float record = SocialSvc._GameData.data.record / 500f;
		float totalDist = SocialSvc._GameData.data.total_distance / 5000f;
		float playNum = SocialSvc._GameData.data.play_num / 10f;
		float diff = _StartSpeed - _NewbieSpeed;

		if(record > 1f) record = 1f;
		if(totalDist > 1f) totalDist = 1f;
		if(playNum > 1f) playNum = 1f;

		// Blends three progress ratios, each capped at 1. Example: record 250 gives 0.5, total
		// distance 10000 gives 1, play count 3 gives 0.3. That makes value 0.175 + 0.35 + 0.09 =
		// 0.615, so speed = 0.045 + 0.615 × 0.004 ≈ 0.04746.
		float value = record * 0.35f + totalDist * 0.35f + playNum * 0.3f;
		if(value > 1) value = 1f;
		_Speed = _NewbieSpeed + (value * diff);
		_ThemeStartSpeed = _Speed;
		_MaxSpeed	= _Speed;

		_DisableInput = false;

		_DoubleJumped = false;

		_OnLanding = false;
		_OnGround = true;
		_TileUpdated = false;

		_DisableMove = false;
		_DisableDistance = false;

		_Nindog.GetComponent<Nindog>().Reset();

		_SkillFlag = SocialSvc._GameData.data.skill;
		// With no World instance, every skill bit from 0 to 11 is set, which covers all six
		// skills.
		if(World._Instance == null) {
			Debug.Log(" * Ninja.Reset On World is NULL");
			_SkillFlag = 4095;
		}
		Debug.Log(" * Ninja.Reset> skill=" + _SkillFlag);

		// Must come after _SkillFlag is loaded, because it shows or hides each skill's prop from
		// the bits.
		TestSkills();

		// skin change
		SetSkin(SocialSvc._GameData.data.char_selection);

		// exclamation y pos
		float exy = 0.587f + 0f;
		// The warning marks are raised when the companion is shown, so they sit above it.
		if(HaveSkill(Ninja.SKILL.NINDOG))
			exy += 0.3f;

		_EfctExclamation.transform.localPosition = new Vector3(0f, exy, 0f);
		_EfctDblExclamation.transform.localPosition = new Vector3(0f, exy, 0f);
	}

	public void SetExclamation()
	{
		_EfctExclamation.SetActive(true);
		Animator ani = _EfctExclamation.GetComponent<Animator>();
		ani.Play("Exlamation", 0, 0f);
		StartCoroutine(WaitDisableExclamation());
	}

	IEnumerator WaitDisableExclamation()
	{
		yield return new WaitForSeconds(0.75f);
		_EfctExclamation.SetActive(false);
	}

	public void SetDblExclamation()
	{
		_EfctDblExclamation.SetActive(true);
		Animator ani = _EfctDblExclamation.GetComponent<Animator>();
		ani.Play("DblExclam", 0, 0f);
		StartCoroutine(WaitDisableDblExclamation());
	}

	IEnumerator WaitDisableDblExclamation()
	{
		yield return new WaitForSeconds(0.75f);
		_EfctDblExclamation.SetActive(false);
	}

	/// <summary>
	/// Zeroing the trail time for one frame hides the streak that Reset's jump back to the origin
	/// would otherwise draw. The trail then gets its old length back.
	/// </summary>
	IEnumerator ResetTrail()
	{
		float trailTime = _Trail.time;
		_Trail.time = 0;
		yield return new WaitForEndOfFrame();
		_Trail.time = trailTime;
	}

	/// <summary>
	/// Writes the new record only into the in-memory game data. It returns true only when the
	/// distance is strictly greater than the record.
	/// </summary>
	public bool TestBestDistance()
	{
		if(SocialSvc._GameData.data.record < _Distance) {
			SocialSvc._GameData.data.record = (uint)_Distance;
			return true;
		}
		return false;
	}
	
	// 모델 메터리얼 처리
	void SetModelMat(Material mat)
	{
		for(int i = 0; i < _ModelRenderer.Length; ++i) {
			_ModelRenderer[i].sharedMaterial = mat;
		}
	}

	public void SetModelMat(bool is_burn)
	{
		SetModelMat(is_burn ? _MatBurn : _MatNormal);
	}

	IEnumerator WaitGameover()
	{
		yield return new WaitForSeconds(1.0f);
		World._Instance.SetState(World.STATE.GAMEOVER);
	}

	/// <summary>
	/// Replaces the vertical velocity outright, lifts the character by up_pos and puts gravity back
	/// to its default.
	/// </summary>
	void SetJumped(float vy, float up_pos)
	{
		_JumpForce = vy;
		Vector3 p = transform.position;
		p.y += up_pos;
		transform.position = p;
		_Gravity = 0.025f;
	}


	void Update()
	{
		// Input is read only while the world is playable and after the first tile has been
		// crossed.
		if(World.OnPlayable() && _Distance > 0) {
			TestTouch();
		}

		// move efct
		if(_EfctNewRecord.activeSelf)
			_EfctNewRecord.transform.parent.position = transform.position;
		if(_EfctNIN.activeSelf)
			_EfctNIN.transform.parent.position = transform.position;

		// Debug
		if(_DebugText.activeSelf) {
			_DebugText.transform.LookAt(World._Instance._Camera.transform);
			string txt = string.Empty;
			txt += LangPack.Get(Preference._Instance._Skins[_SkinIDX].name_idx) + "\r\n";
			txt += "Spd" + _Speed.ToString() + "/" + _MaxSpeed.ToString() + "\r\n";
			txt += "Dst" + _Distance.ToString() + "/" + _InternalDistance.ToString();
			_DebugText.GetComponent<TextMesh>().text = txt;
		}
	}

	void TestTouch()
	{
		if(_DisableInput) return;
		if(Tutorial._Enable) return;

		// Keyboard A and L do the same as a left-half and a right-half tap.
		if(Input.GetKeyDown(KeyCode.A)) {
			ChangeDirection();
		}
		if(Input.GetKeyDown(KeyCode.L)) {
			DoJump();
		}
		for(int i = 0; i < Input.touchCount; ++i) {
			Touch t = Input.GetTouch(i);
			TouchPhase phase = t.phase;

			if(phase == TouchPhase.Began) {
				// Positions are scaled to the 0–1 range, and the top 20% of the screen is ignored.
				// Example: a touch at (300, 900) on a 1080×1920 screen becomes (0.28, 0.47), which
				// turns.
				Vector2 p = new Vector2((t.position.x / Screen.width), (t.position.y / Screen.height));
				if(p.y <= 0.8f) {
					if(p.x < 0.5f)
						ChangeDirection();
					else
						DoJump();
				}
			}
		}
	}

	/// <summary>
	/// Treats the rise as half the time spent crossing width at speed vx. It picks gravity so the
	/// peak lands at that half-time, using vy = 2h/t and g = 2h/t². Example: width 1.5 and vx
	/// 0.0475 give t ≈ 15.79 steps, g ≈ 0.0120 and vy ≈ 0.190. This overwrites _Gravity as a side
	/// effect.
	/// </summary>
	float GetJumpVy(float vx, float width, float height)
	{
		// 벽을 정확히 넘어가는 JumpVelocity를 구한다. init velocity로 할것이 아니라 현재 velocity에 더하는 값으로 구해야함.
		float t = width / vx * 0.5f;		// 체공시간
		_Gravity = (2f * height) / (t * t);		// 중간 높이 도달 시간이 전체 체공시간의 1/2값이다. 여기에서 중력을	구한다.
		float vy = 2f * height / t;

		return vy;
	}


	/// <summary>
	/// Rotation goes first so the move uses the new heading. Position goes before state so
	/// StateThread sees fresh _OnGround, _OnLanding and _TileUpdated values.
	/// </summary>
	void FixedUpdate()
	{
		if(World._Instance == null) return;

		RotationThread();
		UpdatePosition();
		StateThread();

		// scale
		float scx = transform.localScale.x;
		float scDiff = 1f - scx;
		if(scDiff != 0) {
			transform.localScale += (scDiff * 0.25f) * Vector3.one;
		}
	}

	IEnumerator EfctNewRecord()
	{
		_EfctNewRecord.SetActive(true);
		_EfctNewRecord.GetComponent<Animator>().CrossFade("NewRecord", 0f);
		Setup.PlayAtPoint(_SE_NewRecord, transform.position);
		yield return new WaitForSeconds(1f);
		_EfctNewRecord.SetActive(false);
	}

	/// <summary>
	/// Coins are collected. Fire and shuriken triggers kill the character, which may become a
	/// rescue state if the skill is set. The shuriken component may sit on the collider itself or
	/// on its parent.
	/// </summary>
	void OnTriggerEnter(Collider clldr)
	{
		if(clldr.CompareTag("Coin")) {
			clldr.GetComponent<Coin>().OnGet(1);
		}
		else if(clldr.CompareTag("FireDamage")) {
			// Turning the fire collider off first keeps it from firing again on later overlaps.
			clldr.enabled = false;
			SetDie(DYING_REASON.BURN);
			clldr.GetComponent<Attackable>().OnCollisionCallback(gameObject);
		}
		else if(clldr.CompareTag("ShurikenDamage")) {
			Shuriken shuriken = clldr.gameObject.GetComponent<Shuriken>();
			if(shuriken == null)
				shuriken = clldr.transform.parent.GetComponent<Shuriken>();
			SetDie(DYING_REASON.SHURIKEN, shuriken._MeshFilter);
			shuriken.OnCollisionCallback(gameObject);
		}
	}

	/// <summary>
	/// RIGHT aims at 0° yaw and FORWARD at −90°. RotationThread then eases toward that target.
	/// </summary>
	void SetDirection(DIRECTION dir)
	{
		if(dir == DIRECTION.RIGHT) {
			_RotTgDeg = 0f;
		}
		else {
			_RotTgDeg = -90f;
		}
		_DIR = dir;
	}

	public void ChangeDirection()
	{
		// Turning is allowed while running, in the balloon state after it bursts, and during the
		// log shadow once the descent has started. Any other case returns without sound.
		switch(_State) {
		case STATE.RUN:
			// do nothing
			break;

		case STATE.BALLOON:
			if( _BalloonBoom == false )
				return;
			break;

		case STATE.LOGSHADOW:
			if( _JumpOnDown == false )
				return;
			break;

		default:
			return;
		}

		if(_DIR == DIRECTION.RIGHT) {
			SetDirection(DIRECTION.FORWARD);
		}
		else {
			SetDirection(DIRECTION.RIGHT);
		}

		Setup.PlayAtPoint(_SE_Swing, transform.position);
	}

	/// <summary>
	/// A jump from the ground is always allowed, and one more in the air sets _DoubleJumped. The
	/// new velocity replaces the current vertical velocity rather than adding to it.
	/// </summary>
	public void DoJump()
	{
		if (_PassiveState)
			return;

		if (_OnGround)
		{
		}
		else
		{
			if (_DoubleJumped)
				return;

			_DoubleJumped = true;
		}

		_JumpOnDown = false;
		_JumpForce = GetJumpVy(_Speed, _JumpWidth, 1.5f);
		_Ani.CrossFade("JumpUp", 0.1f);
		Setup.PlayAtPoint(_SE_Jump, transform.position);
	}

	void SetJumpDown(float fade_time = 0.1f)
	{
		_Ani.CrossFade("JumpDown", fade_time);
		_JumpOnDown = true;
	}

	/// <summary>
	/// Clears _DoubleJumped so the next airborne phase gets its second jump back.
	/// </summary>
	void DoLanding()
	{
		_Ani.CrossFade("Run", 0.1f);
		GameObject.Instantiate(Preference._Instance._EfctLanding, transform.position, Quaternion.identity);
		_DoubleJumped = false;
		_JumpOnDown = false;
	}

	/// <summary>
	/// Ends a rescue state once the character is back on the ground. It restores the speed stashed
	/// on entry and forces RUN, because the rescue state is still passive.
	/// </summary>
	bool SetPassiveLanding()
	{
		if (_OnGround)
		{
			PopSpeed();
			SetState(STATE.RUN, null, true);
			DoLanding();
			return true;
		}
		return false;
	}

	/// <summary>
	/// Every 30th tile crossed adds the skin's speed step, capped at 0.075; for example crossings
	/// 30, 60 and 90 each raise the speed.
	/// </summary>
	void OnSpeedUp()
	{
		int diff = (int)_InternalDistance % 30;
		if(diff == 0 && _InternalDistance != 0) {
			_Speed += _SpeedStepPerDist;
			if(_Speed > 75/1000f)
				_Speed = 75/1000f;
			if(_Speed > _MaxSpeed) _MaxSpeed = _Speed;
		}
	}

	/// <summary>
	/// Keeps only 30% of the speed gained since the last theme start. Example: a baseline of 0.045
	/// and a current speed of 0.055 give 0.048, which becomes the new baseline.
	/// </summary>
	public void OnThemeUpdate()
	{
		float t = _Speed - _ThemeStartSpeed;
		_Speed = _ThemeStartSpeed + (t * 0.3f);
		_ThemeStartSpeed = _Speed;

		World.SetDebugTxt(_Speed.ToString());
	}

	/// <summary>
	/// Turns by _RotStep times the signed angle gap each step, and snaps once the gap is under
	/// 0.075°. Example: going from 0 to −90 with step 0.25 gives −22.5, then −39.375.
	/// </summary>
	void RotationThread()
	{
		float crntDeg = transform.eulerAngles.y;
		float diff = Globals.GetDiffAngle(crntDeg, _RotTgDeg);
		float newDeg = _RotTgDeg;
		if(Mathf.Abs(diff) >= 0.075f) {
			newDeg  = crntDeg + diff * _RotStep;
		}
		transform.eulerAngles = new Vector3(0, newDeg, 0);
	}

	/// <summary>
	/// The rail base height acts as the floor. Going below it clamps the character and marks a
	/// landing, going above it means airborne with gravity, and being exactly on it zeroes the
	/// vertical velocity. _DisableRun removes only the horizontal part of the move.
	/// </summary>
	void UpdatePosition()
	{
		if(World._Instance == null) return;

		if(_DisableMove) return;

		Rails r = World._Instance._Rails;
		float spd = _DisableRun ? 0 : _Speed;
		Vector3 move = transform.right * spd + new Vector3(0, _JumpForce, 0);
		Vector3 np = transform.position + move;
		float crntBaseZ = r.GetCurrentBaseZ();
		_OnLanding = false;
		_OnGround = true;
		if(np.y < crntBaseZ) {
			np.y = crntBaseZ;
			_OnLanding = true;
		}
		else if(np.y > crntBaseZ) {
			_OnGround = false;
		}

		if(!_OnGround)
			_JumpForce -= _Gravity;
		else
			_JumpForce = 0f;
		
		transform.position = np;
		
		// Saves the rail's report so StateThread can call OnTileUpdate on the same step.
		_TileUpdated = r.UpdateCurrentIDX(transform);
	}

	/// <summary>
	/// The index wraps: −1 becomes the last skin and the count becomes 0, so callers can step by
	/// ±1. Besides meshes, the skin sets turn rate, jump width, speed step and attack value.
	/// </summary>
	public void SetSkin(int skin_idx)
	{
		int skin_max = Preference._Instance._Skins.Length;

		if(skin_idx < 0) skin_idx = skin_max - 1;
		else if(skin_idx >= skin_max) skin_idx = 0;

		// Switches on the extra items of the chosen skin only, and switches off the items of every
		// other skin.
		for(int i = 0; i < skin_max; ++i) {
			NinjaSkin skin = Preference._Instance._Skins[i];
			if(skin.spec_items == null)
				continue;
			for(int j = 0; j < skin.spec_items.Length; ++j) {
				skin.spec_items[j].SetActive(skin_idx == i);
			}
		}

		_SkinIDX = skin_idx;
		_Parts[(int)PART.BODY].sharedMesh = Preference._Instance._Skins[skin_idx].body;
		_Parts[(int)PART.ARM_R].sharedMesh = Preference._Instance._Skins[skin_idx].arm;
		_Parts[(int)PART.ARM_L].sharedMesh = Preference._Instance._Skins[skin_idx].armL;
		_Parts[(int)PART.FOOT_R].sharedMesh = Preference._Instance._Skins[skin_idx].foot;
		_Parts[(int)PART.FOOT_L].sharedMesh = Preference._Instance._Skins[skin_idx].foot;
		_RotStep = Preference._Instance._Skins[skin_idx].rot_step;
		_JumpWidth = Preference._Instance._Skins[skin_idx].jump_width;
		_SpeedStepPerDist = Preference._Instance._Skins[skin_idx].spd_step;
		_AttackPoint = Preference._Instance._Skins[skin_idx].atk_point;
	}

	/// <summary>
	/// The rescue states keep the camera following even though they are passive. Stun and death
	/// stop it.
	/// </summary>
	public bool CameraFollowDisable()
	{
		switch(_State) {
		case STATE.WATERDROP:
		case STATE.BALLOON:
		case STATE.LOGSHADOW:
			return false;
		}
		return _PassiveState;
	}

	public bool CameraFollowYEnable()
	{
		switch(_State) {
		case STATE.LOGSHADOW:
			return true;
		}
		return false;
	}

	public bool IsDie()
	{
		return (_State == STATE.DIE);
	}

	/// <summary>
	/// Calls that are not forced are rejected if the state is unchanged or a passive state is
	/// active. The redirect branches return from their nested call, which has already recorded its
	/// own state, so the tail here is skipped.
	/// </summary>
	public bool SetState(STATE new_state, object data = null, bool force = false)
	{
		if(World._Instance == null)
			return false;

		Debug.Log("Ninja.SetState=" + new_state.ToString() + ", FORCE=" + force.ToString());

		if(!force) {
			if(_State == new_state) return false;
			if(_PassiveState) return false;
		}

		// Clears the passive flag so each case sets it again if it needs it.
		_JumpOnDown = false;
		_PassiveState = false;

		Rails rail = World._Instance._Rails;
		switch(new_state) {
		case STATE.RUN:
			_Ani.CrossFade("Run", 0.1f);
			_DoubleJumped = false;
			break;

		case STATE.STUN:
			{
				// With the log-shadow skill, a stun becomes a log shadow aimed at the stun source.
				// Otherwise the character is knocked up and turned 90° from the given angle, and
				// StateThread drives it backwards after a short delay.
				STUN_DATA std = (STUN_DATA)data;
				if(HaveSkill(SKILL.LOG_SHADOW)) {
					return SetLogShadow(1, null, std.src_tr);
				}
				else {
					_PassiveState = true;
					_Ani.CrossFade("Stun", 0.1f);
					_JumpForce = 0.25f;
					_Gravity = 0.02f;
					Vector3 pt = transform.position;
					pt.y += 0.1f;
					transform.position = pt;
					_DisableMove = true;
					_OnGround = false;
					_RotTgDeg = std.deg + 90f;
					PushSpeed(0);
					_StunForce = -0.5f;
					Setup.PlayAtPoint(_SE_Groggy, transform.position);
				}
			}
			break;

		case STATE.WATERDROP:
			_PassiveState = true;
			SetModelMat(_MatBurn);
			_Ani.CrossFade("WaterDrop", 0.1f);
			_EfctSmoke.SetActive(true);
			SetJumped(0.25f, 0.1f);
			PushSpeed(0);
			Setup.PlayAtPoint(_SE_Burn, transform.position);
			// Turns off the bonfire collider on the next tile so the rescue is not cut short by a
			// second burn.
			Wall tile = rail.GetNextTile();
			if(tile.GetType() == Wall.TYPE.BONFIRE) {
				tile.obstacle.GetComponent<BoxCollider>().enabled = false;
			}
			break;

		case STATE.BALLOON:
			{
				_PassiveState = true;
				bool is_right = false;
				// The balloon heads 3 units above the next safe tile, and the character faces that
				// tile's direction.
				Vector3 tg_pos = rail.GetNextSafeTileAndDir(out is_right).transform.position;
				tg_pos.y += 3f;
				_Balloon.SetTargetPosition(tg_pos);
				_DisableMove = true;
				_BalloonBoom = false;
				_Ani.CrossFade("Balloon", 0.1f);

				SetDirection(is_right ? DIRECTION.RIGHT : DIRECTION.FORWARD);
			}
			break;

		case STATE.LOGSHADOW:
			_PassiveState = true;
			LOGSHADOW_DATA ld = (LOGSHADOW_DATA)data;
			Vector3 ps = transform.position;
			
			ps.y = rail.GetCurrentBaseZ();

			// Efct logs
			GameObject obj = GameObject.Instantiate(_EfctLog, ps, Quaternion.identity);
			obj.GetComponent<EfctLog>().SetMeshFilter(ld.mesh_filter);
			
			// The glide target is fixed at height 2, with near-zero gravity while the state runs.
			ld.tg_pos.y = 2f;
			_Gravity = 0.0001f;
			_LogShadowTgPos = ld.tg_pos;

			GameObject.Instantiate(Preference._Instance._EfctLanding, transform.position, Quaternion.identity);

			_Log.SetActive(false);
			PushSpeed(0);

			_OnGround = false;
			_JumpOnDown = false;
			_Ani.CrossFade("Shadow", 0.1f);
			// The raised animator speed also marks that the glide is still running; StateThread
			// sets it back to 1 exactly once.
			_Ani.speed = 1.65f;

			Setup.PlayAtPoint(Preference._Instance._LogShadow, Vector3.zero);
			break;

		case STATE.DIE:
			_PassiveState = true;
			DYING_DATA dd = (DYING_DATA)data;
			_DieReason = dd.reason;
			// FALLING and BURN may turn into balloon or water-drop rescues, and SHURIKEN into a
			// log shadow. Those paths return early, so no game-over timer is started.
			switch(_DieReason) {
			case DYING_REASON.FALLING:
				if(HaveSkill(SKILL.BALLOON)) {
					return SetState(STATE.BALLOON, null, true);
				}
				else {
					_Speed = 0f;
					_Ani.CrossFade("Die_Falling", 0.1f);

					Setup.PlayAtPoint(_SE_Falling, transform.position);
				}
				break;

			case DYING_REASON.STUN_FALLING:
				_Speed = 0f;
				_Ani.CrossFade("Die_Falling", 0.1f);

				Setup.PlayAtPoint(_SE_Falling, transform.position);
				break;

			case DYING_REASON.BURN:
				if(HaveSkill(SKILL.WATER_DROP)) {
					return SetState(STATE.WATERDROP, null, true);
				}
				else {
					_Speed *= 0.5f;
					_Ani.CrossFade("Die_Burn", 0.1f);
					_EfctSmoke.SetActive(true);
					SetModelMat(_MatBurn);
					
					SetJumped(0.25f, 0.1f);
					
					Setup.PlayAtPoint(_SE_Burn, transform.position);
				}
				break;

			case DYING_REASON.SHURIKEN:
				{
					MeshFilter mf = (MeshFilter)dd.data;
					Setup.PlayAtPoint(_SE_Shuriken, transform.position);

					if(HaveSkill(SKILL.LOG_SHADOW)) {
						return SetLogShadow(0, mf);
					} else {
						_Speed = 0f;
						_Ani.CrossFade("Die_Shuriken", 0.1f);
						
						_Shuriken.SetActive(true);
						_Shuriken.GetComponent<MeshFilter>().mesh = mf.sharedMesh;
						_Shuriken.transform.localScale = mf.transform.localScale * 2f;
						SetJumped(0.1f, 0.1f);
					}
				}
				break;

			}
			
			// Game over is called one second after a death that has no rescue.
			StartCoroutine(WaitGameover());
			_Gravity = 0.025f;
			break;
		}
		// The start time and position are read by the balloon lerp and the log-shadow and stun
		// timers.
		_State = new_state;
		_StateTick = 0;
		_StateStTime= Time.time;
		_StateStPos = transform.position;

		return true;
	}

	/// <summary>
	/// Type 0 comes from a shuriken and glides from the current spot. Type 1 comes from a stun: it
	/// needs tr, re-enables tr's BoxCollider and aims at tr's position.
	/// </summary>
	bool SetLogShadow(int type, MeshFilter mf, Transform tr = null)
	{
		Vector3 tg_pos = transform.position;
		_LogShadowTg = tr;

		// Stun에서 넘어온 경우. 
		if(type == 1) {
			tr.GetComponent<BoxCollider>().enabled = true;
			tg_pos = tr.position;
		}
		return SetState(STATE.LOGSHADOW, new LOGSHADOW_DATA(tg_pos, type, mf), true);
	}

	void StateThread()
	{
		Rails rail = World._Instance._Rails;

		switch(_State) {
		case STATE.RUN:
			if(World._Instance._State != World.STATE.PLAY)
				break;

			// On the ground, an unsafe tile under the character kills it by falling. In the air,
			// the falling animation starts once, when the vertical velocity turns negative.
			if(_OnGround) {
				if(!rail.IsCrntTileSafe(transform.position)) {
					SetDie(DYING_REASON.FALLING);
				}
				else if(_OnLanding) {
					DoLanding();
				}
			}
			else {
				if(_JumpForce < 0f && !_JumpOnDown) {
					SetJumpDown();
				}
			}

			if(_TileUpdated && World.OnPlayable()) {
				OnTileUpdate();

			}
			break;

		case STATE.WATERDROP:
			break;

		case STATE.BALLOON:
			// 벌룬 아래 둘 중 하나가 실행되므로 실행될 때만 SetState되는 형태로 바꾸지 말 것.
			if(_BalloonBoom == false) {
				// Hangs one unit below the balloon, moving from the start position by the
				// balloon's progress value.
				Vector3 ptTg = _Balloon.transform.position;
				ptTg.y--;
				float tmTg = _Balloon._TgDeltaTime;
				transform.position = Vector3.Lerp(_StateStPos, ptTg, tmTg);
			}
			else {
				SetPassiveLanding();
			}
			break;

		case STATE.LOGSHADOW:
			// 방향
			{
				// Faces along the current tile on every step of the glide.
				Wall t = rail.GetCurrentTile();
				bool is_right = t.is_right;
				SetDirection(is_right ? DIRECTION.RIGHT : DIRECTION.FORWARD);
			}

			// 위치
			float sec = Time.time - _StateStTime;
			// Glides from the start to the target over 0.75 s.
			if(sec < 0.75f) {
				transform.position = Vector3.Lerp(_StateStPos, _LogShadowTgPos, sec / 0.75f);
			}
			else {
				// Runs once: it snaps to the target, restores the animator speed and starts the
				// fall.
				if(_Ani.speed > 1f) {
					transform.position = _LogShadowTgPos;	// 마지막에 정확한 위치 셋팅
					_Ani.speed = 1f;
					SetJumpDown(0.5f);
				}

				// 마지막 1초는 Gravity로 Down.
				_Gravity *= 1.25f;
				if(SetPassiveLanding()) {
					DisableSkill(SKILL.LOG_SHADOW);
					_Gravity = 0.025f;
				}
			}
			break;

		case STATE.STUN:
			// Waits 10/60 s (about 0.167 s). Then, while airborne, the character drifts backwards
			// at −0.5, −0.375 and so on. On touching ground it forces a stun-falling death, since
			// the passive flag would block a normal SetState.
			if(Time.time - _StateStTime < 10f / 60f) break;

			_DisableMove = false;
			if(_OnGround) {
				_Speed = _SavedSpeed;
				SetDie(DYING_REASON.STUN_FALLING, 0, true);
			}
			else {
				_Speed = _StunForce;
				_StunForce *= 0.75f;
			}
			break;

		case STATE.DIE:
			switch(_DieReason) {
			case DYING_REASON.BURN:
				// A burn death keeps sliding while in the air and stops once grounded.
				if(_OnGround)
					_Speed = 0f;
				break;
			}
			break;
		}

		// The shadow is hidden over unsafe tiles or after death. Otherwise its alpha is 0.5 − y/2,
		// clamped: y = 0 gives 0.5, y = 0.6 gives 0.2, and y ≥ 1 gives 0. It is pinned just above
		// y = 0.
		bool safe = rail.IsCrntTileSafe(transform.position);
		SpriteRenderer sr = _Shadow.GetComponent<SpriteRenderer>();
		Color sc = sr.color;
		if(!safe || _State == STATE.DIE) {
			sc.a = 0;
		}
		else {
			float y = transform.position.y * 0.5f;
			if(y < 0f) y = 0f;
			else if(y > 0.5f) y = 0.5f;
			sc.a = 0.5f - y;
		}
		sr.color = sc;

		Vector3 stp = _Shadow.transform.position;
		stp.y = 0.001f;
		_Shadow.transform.position = stp;
	}

	/// <summary>
	/// Runs once per tile crossed: it counts distance, may raise speed, warns about shurikens on
	/// the next tile, and marks a new record.
	/// </summary>
	void OnTileUpdate()
	{
		Rails r = World._Instance._Rails;

		++_InternalDistance;

		if(_DisableDistance) {
		} else {
			++_Distance;
			HUD._Instance.SetDistance(_Distance);
		}

		OnSpeedUp();

		// Shuriken type 1 shows a single mark and type 2 a double one; other values show nothing.
		switch(r.GetNextTile().GetShurikenType()) {
		case 1:
			SetExclamation();
			break;

		case 2:
			SetDblExclamation();
			break;
		}

		uint r_dist = SocialSvc._GameData.data.record;
		// Fires once a run when the distance reaches a nonzero stored record. The active flag is
		// the guard, and Reset clears it.
		if(_Distance >= r_dist && r_dist != 0 && !_Flag.activeSelf) {
			_Flag.SetActive(true);
			StartCoroutine(EfctNewRecord());
		}
	}

	/// <summary>
	/// Restores the speed from the single slot. A second PushSpeed before it would have replaced
	/// the stored value.
	/// </summary>
	public void PopSpeed()
	{
		_Speed = _SavedSpeed;
	}

	/// <summary>
	/// Only one value is kept, so nested pushes lose the older speed.
	/// </summary>
	public void PushSpeed(float spd)
	{
		_SavedSpeed = _Speed;
		_Speed = spd;
	}

	public bool HaveSkill(SKILL skill)
	{
		int flag = 1 << (int)skill;
		if((_SkillFlag & flag) != 0) return true;
		return false;
	}

	/// <summary>
	/// Sets the skill bit and shows the matching prop; NINDOG also resets the companion.
	/// </summary>
	public void EnableSkill(SKILL skill)
	{
		int flag = 1 << (int)skill;
		_SkillFlag |= (uint)flag;

		switch(skill) {
		case SKILL.BALLOON:
			_Balloon.SetEnable(true);
			break;

		case SKILL.WATER_DROP:
			_Basket.SetActive(true);
			break;

		case SKILL.LOG_SHADOW:
			_Log.SetActive(true);
			break;

		case SKILL.NINDOG:
			_Nindog.gameObject.SetActive(true);
			_Nindog.GetComponent<Nindog>().Reset();
			break;

		case SKILL.DOUBLE_JUMP:
			break;

		case SKILL.INSANE:
			break;
		}
	}

	/// <summary>
	/// Applies the current bit again, so props match the flags loaded in Reset.
	/// </summary>
	void TestSkill(SKILL skill) {
		if((_SkillFlag & (1 << (int)skill)) != 0) {
			EnableSkill(skill);
		}
		else {
			DisableSkill(skill);
		}
	}

	void TestSkills()
	{
		TestSkill(SKILL.DOUBLE_JUMP);
		TestSkill(SKILL.WATER_DROP);
		TestSkill(SKILL.LOG_SHADOW);
		TestSkill(SKILL.BALLOON);
		TestSkill(SKILL.NINDOG);
		TestSkill(SKILL.INSANE);
	}

	/// <summary>
	/// Clears the bit and hides the matching prop. DOUBLE_JUMP and INSANE only lose their bit.
	/// </summary>
	public void DisableSkill(SKILL skill)
	{
		int flag = 1 << (int)skill;
		_SkillFlag &= (uint)~flag;

		switch(skill) {
		case SKILL.BALLOON:
			_Balloon.SetEnable(false);
			break;

		case SKILL.WATER_DROP:
			_Basket.SetActive(false);
			break;

		case SKILL.LOG_SHADOW:
			_Log.SetActive(false);
			break;

		case SKILL.NINDOG:
			_Nindog.gameObject.SetActive(false);
			break;
		}
	}

	/// <summary>
	/// Called when the balloon bursts. It stashes the running speed and zeroes it, releases
	/// movement so gravity acts, and uses up the balloon skill. StateThread then lands the
	/// character through SetPassiveLanding.
	/// </summary>
	public void OnBalloonBoom()
	{
		_BalloonBoom = true;
		PushSpeed(0);
		_OnGround = false;
		_DisableMove = false;
		SetJumpDown(0.1f);
		DisableSkill(SKILL.BALLOON);
	}

	public void AddNindogCoin(Coin coin, int index = -1)
	{
		_Nindog.GetComponent<Nindog>().AddCoin(coin, index);
	}


	/// <summary>
	/// Not forced by default, so a death during a passive state is ignored unless the caller forces
	/// it.
	/// </summary>
	void SetDie(DYING_REASON reason, object data = null, bool force = false)
	{
		SetState(STATE.DIE, new DYING_DATA(reason, data), force);
	}
}
