/*
 * Builds and maintains the endless track of Wall tiles the runner moves along, and drives stage
 * progress, bosses and visual themes from the distance run. While the game is not paused, Update
 * keeps _FowardN tiles ahead of the current tile by calling AddPattern, and trims tiles behind
 * beyond _BackN. AddPattern rebuilds the allowed pattern list from the per-stage script in
 * OnStageEvent and appends one pattern's worth of tiles through GenerateTile. UpdateCurrentIDX
 * advances _CrntIdx as the player crosses into the next tile and, at fixed in-stage distances,
 * arms a boss with SetBoss; AddPattern then lays straight tiles and spawns the boss on the fifth.
 * OnDefeatBoss removes the boss and, for an end-of-stage boss, moves to the next stage and starts
 * a theme change, whose ground fade and light rotation OnThemeThread steps each frame.
 */
using UnityEngine;
using System.Collections ;
using System.Collections.Generic ;

public class Rails : MonoBehaviour {
	/// <summary>
	/// State of the single boss that can be armed or active. SetBoss arms it and CreateBoss fills
	/// obj and counts encount. DestroyBoss clears everything except encount, so encount accumulates
	/// over a run until Init calls reset.
	/// </summary>
	private struct stBossParam
	{
		/// <summary>
		/// Index into _PrefabBoss; -1 means no boss is armed.
		/// </summary>
		public int		idx ;
		public GameObject	obj ;
		/// <summary>
		/// Number of straight tiles laid since SetBoss; AddPattern spawns the boss when it reaches
		/// 5.
		/// </summary>
		public int		idleCount ;
		public int		encount ;
		public bool		enable ;
		public bool		isMidBoss ;

		public void reset()
		{
			idx		= -1 ;
			obj		= null ;
			idleCount	= 0 ;
			enable = false ;
			isMidBoss	= false ;
			encount		= 0 ;
		}
	};

	/// <summary>
	/// These values pass through SetBoss into _BossParam.idx and index _PrefabBoss directly, so
	/// this order must match that array; NONE (-1) makes SetBoss do nothing.
	/// </summary>
	enum BOSSIDX
	{
		NONE		= -1,
		SAMURAI		= 0,
		MIKO,
		ONIMASK,
		BENKEI,

		END,
	};

	/// <summary>
	/// Member order matters: _Tiers groups patterns as consecutive value ranges, so inserting or
	/// moving a member changes which patterns every tier unlocks.
	/// </summary>
	public enum PATTERN {
		NONE = -1,
		IDLE,
		CHANGE_DIR,
		EMPTY,
		BONFIRE,
		SHURIKEN,
		EMPTY_HARD,
		BONFIRE_HARD,
		SHURIKEN_HARD,
		DOUBLE_EMPTY,
		DOUBLE_BONFIRE,
		ASHIGARU,
		CHARM,
		ASHIGARU_SPEAR,
		COMPLEX,
		DOUBLE_SHURIKEN,
		DOUBLE_EMPTY_HARD,
		DOUBLE_BONFIRE_HARD,
		EMPTY_NIGHTMARE,
		BONFIRE_NIGHTMARE,
		CHARM_HARD,
		DOUBLE_EMPTY_NIGHTMARE,
		DOUBLE_BONFIRE_NIGHTMARE,
		COMPLEX_NIGHTMARE,
		DAISHURIKEN,
		DOUBLE_EMPTY_HELL,
		DOUBLE_BONFIRE_HELL,
		TUTORIAL,

		ON_BOSS_DEFEAT,
		UPSTAIR,
		END,
	}

	/// <summary>
	/// Tier n (n &gt;= 1) unlocks every PATTERN value above _Tiers[n-1] up to and including
	/// _Tiers[n]. For example, tier 4 covers EMPTY_HARD, BONFIRE_HARD and SHURIKEN_HARD (values 5
	/// to 7), and tier 7 covers CHARM and ASHIGARU_SPEAR. Tier 0 only marks the lower bound and
	/// adds nothing.
	/// </summary>
	private	PATTERN[]	_Tiers	= new PATTERN[]{
		PATTERN.CHANGE_DIR, // Tier 0
		PATTERN.EMPTY, PATTERN.BONFIRE, PATTERN.SHURIKEN, PATTERN.SHURIKEN_HARD, PATTERN.DOUBLE_BONFIRE, PATTERN.ASHIGARU, PATTERN.ASHIGARU_SPEAR, PATTERN.DOUBLE_SHURIKEN,
		PATTERN.DOUBLE_BONFIRE_HARD, PATTERN.BONFIRE_NIGHTMARE, PATTERN.DOUBLE_BONFIRE_NIGHTMARE, PATTERN.DAISHURIKEN, PATTERN.DOUBLE_BONFIRE_HELL,
	};

	private	List<int>	_LenStOfStage	= new List<int>() ;	// ステージごとの累積距離

	public	const uint	_INITIAL_GOLD	= 1000 ;
	public	const int	_DAY_CHARGE_GOLD		= 200 ;// 一日一回のチャージ額
	public	const int	_GOLD_RATE		= 5 ;//まくや購入レート
	public	const int	_SCROLL_PRICE	= 200 ;//巻物値段

	[HideInInspector]
	public	int	_Stage ;	// ステージ

	/// <summary>
	/// Update adds patterns while fewer than this many tiles lie ahead of the current one, and
	/// destroys one tile per frame while more than _BackN lie behind it.
	/// </summary>
	public	int		_FowardN	= 5;
	public	int		_BackN		= 5;

	public	GameObject	_PrefabWall ;
	public	GameObject	_PrefabTextTile ;
	public	GameObject	_PrefabBestFlag ;
	public	GameObject[]	_PrefabBoss ;

	[HideInInspector]
	public	float		_CubeSize	= 1.0f ;

	/// <summary>
	/// Index in _List of the tile the player is on. DestroyCube decrements it so it keeps pointing
	/// at the same tile after the head of the list is removed.
	/// </summary>
	[HideInInspector]
	public	int		_CrntIdx;

	/// <summary>
	/// Tiles in path order, oldest first; each new tile is placed one unit from the last one.
	/// </summary>
	private	List<Wall>	_List = new List<Wall>() ;

	private	int	_EmptyWeight;
	private	int	_UpWeight;
	/// <summary>
	/// Height of the top surface for newly generated tiles; tile centres sit half a cube below it.
	/// </summary>
	private	float	_BaseZ;
	private	int	_GameOverIdx ;
	private	int	_AshigaruPattern ;
	private bool _PrevDir = true ;
	/// <summary>
	/// Percent chance per AddPattern call of a turn and of a pattern from _Patterns; the remaining
	/// 100 minus both yields a straight tile. OnStageEvent overwrites these as distance grows, and
	/// stage changes reset them to 60 and 33.
	/// </summary>
	private	int	_PtrnRateChangeDir	= 60 ;	// 方向変化
	private	int	_PtrnRateNormal		= 33 ;	// 通常

	private	bool		_ThemeUpdated;
	/// <summary>
	/// One shared object handed to every new Wall. AddPattern sets len and pos to start a coin run
	/// and decrements len once per call.
	/// </summary>
	private	Wall.CoinGen	_CoinGen = new Wall.CoinGen();
	private	PATTERN	_PatternLimit = PATTERN.CHANGE_DIR ;
	/// <summary>
	/// Rebuilt on each AddPattern call. Index 0 is always CHANGE_DIR and is skipped by the random
	/// pick, and a tier added twice appears twice, doubling its share.
	/// </summary>
	private	List<PATTERN>	_Patterns = new List<PATTERN> ();
	/// <summary>
	/// Number of upcoming AddPattern calls forced to straight tiles with a coin after an
	/// end-of-stage boss is beaten.
	/// </summary>
	private	int		_ForceIDLEPattern ;

	private	stBossParam	_BossParam ;

	public RailTheme[]	_Theme ;
	private	int	_ThemeIdx ;
	private	float	_ThemeStTime ;
	private	MeshRenderer	_GroundRndr ;
	private Material	_GroundMat ;
	public	GameObject	_Ground ;
	public	Light		_Light;
	private	Quaternion	_LightStQuat ;
	private	Quaternion	_LightEdQuat ;
	public	GameObject	_SakuraEffect ;

	private	bool	_Test ;

	/// <summary>
	/// Phase of the ground fade that OnThemeThread advances; OnChangeTheme waits for FADEOUT to
	/// return to IDLE before applying the new theme.
	/// </summary>
	enum THEME_STATE
	{
		IDLE,
		FADEOUT,
		FADEIN,

		END,
	}

	private	THEME_STATE	_ThemeState ;
	/// <summary>
	/// Text written onto the next straight tile, then cleared; StageToNext sets it to the stage
	/// label.
	/// </summary>
	private	string		_WallStr = string.Empty ;

	public	AudioClip	_BossDefeat ;

	/// <summary>
	/// Per-stage script. The switch keys on stage + 1, so stage index 0 runs case 1, and any stage
	/// past case 6 returns -1, which is how InitLevel finds the stage count. Event 0 returns the
	/// stage length, event 2 the end boss index, and event 3 a mid-boss index or -1. Event 1
	/// returns -1 but appends unlocked tiers to _Patterns and sets the pattern rates.
	/// </summary>
	private int OnStageEvent( int stage, int evnt )
	{//////////////////////////////////////////////////////////////////////////
	// stage	: 現在ステージ
	// event:
	//  0 : ステージ長取得(足切りはランダムを使用すること)
	//  1 : 現在ステージの生成パターンを取得
	//  2 : ステージのボスを取得
	//  3 : ステージ中ばさみボス
	//////////////////////////////////////////////

		int	ret	= -1;
		int nDist = 0 ;
		// Only the pattern and mid-boss events depend on the distance into the current stage;
		// lengths and end bosses do not.
		if( (evnt == 1) || (evnt == 3) )
		{
			nDist = CrntStageDist ;
		}

		// BossRun shortens every stage to 25 steps.
		System.Action<int>	RetLen	= (int len) =>
		{
			if( Preference.BossRun )
			{
				ret	= 25 ;
			}
			else
			{
				ret	= len ;
			}
		};

		// Appends the whole tier once nDist reaches len; tier 0 adds nothing.
		System.Action<int,int>	Ptrn	= ( len, tier ) =>
		{
			if( nDist >= len )
			{
				if( tier == 0 )
				{
					return ;
				}
				for( PATTERN p = _Tiers[tier-1]+1 ; p <= _Tiers[tier] ; p++ )
				{
					_Patterns.Add( p ) ;
				}
			}
		};

		System.Action<BOSSIDX>	RetBoss	= (BOSSIDX idx) =>
		{
			ret	= (int)idx ;
		};

		// Uses equality, so the mid boss is reported only at exactly len steps into the stage.
		System.Action<int,BOSSIDX>	MidBoss	= (int len,BOSSIDX idx) =>
		{
			if( nDist == len )
			{
				ret	= (int)idx ;
			}
		};

		// Picks a random index 0 to 3 at every nonzero multiple of len, for example at 500, 1000
		// and 1500 into the stage; otherwise -1.
		System.Action<int>	NoOnimask	= (int len) =>
		{
			if( nDist == 0 )
			{
				ret	= -1 ;
			}
			else
			if( nDist % len == 0 )
			{
				ret	= UnityEngine.Random.Range(0,4) ;
			}
			else
			{
				ret	= -1 ;
			}
		};

		// Applies only once nDist reaches len. The calls are listed in rising len order, so the
		// last one reached wins; at 130 into stage 1, the (125,40,10) call sets 40 and 10.
		System.Action<int,int,int>	RateChange	= (int len,int change,int normal) =>
		{
			if( nDist >= len )
			{
				_PtrnRateChangeDir	= change ;
				_PtrnRateNormal		= normal ;
			}
		};

		switch( stage + 1 )
		{
		case 1 :
				if( evnt == 0 )	RetLen(300) ;
			else
				if( evnt == 1 )
				{
					// With rates 20 and 0, num in AddPattern is 80, so r 0 to 80 (81%) gives a
					// straight tile and 81 to 99 (19%) a turn. No pattern from _Patterns can be
					// chosen until a nonzero second rate arrives at 75.
					RateChange( 0,20, 0) ;
					RateChange( 25,30, 0) ;
					RateChange( 50,40, 0) ;

					Ptrn(   75,1) ;
					RateChange( 75,0,40) ;
					RateChange(100,50, 0) ;
					RateChange(125,40,10) ;
					RateChange(150,35,20) ;
					RateChange(200,40,20) ;
					Ptrn(  250,2) ;
					RateChange(250,30,20) ;
					Ptrn(  275,3) ;
					RateChange(275,30,20) ;
				}
				else if( evnt == 2 )	RetBoss(BOSSIDX.SAMURAI) ;
				else if( evnt == 3 )
				{
				}
		break ;
		
		case 2 :
				if( evnt == 0 )	RetLen(500) ;
			else
				if( evnt == 1 )
				{
					RateChange(  0,60, 0) ;
					RateChange( 50,70, 0) ;

					Ptrn(  75,1) ;
					RateChange( 75,45,10) ;
					Ptrn( 100,2) ;
					Ptrn( 100,3) ;
					RateChange(100,35,25) ;
					RateChange(125,40,30) ;
					Ptrn( 150,4) ;
					RateChange(150,40,20) ;
					RateChange(200,40,35) ;
					Ptrn( 250,5) ;
					RateChange(250,40,20) ;
					RateChange(300,40,30) ;
					Ptrn( 350,6) ;
					RateChange(350,40,20) ;
					RateChange(400,40,30) ;
					Ptrn( 450,7) ;
					RateChange(450,40,20) ;
					RateChange(475,45,30) ;
				}
				else if( evnt == 2 )	RetBoss(BOSSIDX.BENKEI) ;
				else if( evnt == 3 )
				{
				}
		break ;
		
		case 3 :
				if( evnt == 0 ) RetLen(700) ;
			else
				if( evnt == 1 )
				{
				RateChange(  0,65, 0) ;
				RateChange( 50,70, 0) ;

				Ptrn(  75,1) ;
				RateChange( 75,45,20) ;
				Ptrn( 100,2) ;
				Ptrn( 100,3) ;
				Ptrn( 100,4) ;
				RateChange(100,40,25) ;
				RateChange(150,45,30) ;
				Ptrn( 200,5) ;
				Ptrn( 200,6) ;
				Ptrn( 200,7) ;
				RateChange(200,40,25) ;
				RateChange(250,45,30) ;
				Ptrn( 300,8) ;
				RateChange(300,20,30) ;
				RateChange(325,30,40) ;
				Ptrn( 400,9) ;
				RateChange(400,20,30) ;
				RateChange(425,50,30) ;
					// Tier 9 is added a second time here, so DOUBLE_EMPTY_HARD and
					// DOUBLE_BONFIRE_HARD get twice the weight from 550 on.
					Ptrn( 550,9) ;
					RateChange(550,50,20) ;
				RateChange(600,50,30) ;
				RateChange(650,50,35) ;
				}
				else if( evnt == 2 )	RetBoss(BOSSIDX.MIKO) ;
				else if( evnt == 3 )	MidBoss(500,BOSSIDX.SAMURAI) ;
		break ;
		
		case 4 :
				if( evnt == 0 )	RetLen(1000) ;
			else
				if( evnt == 1 )
				{
				RateChange(  0,70, 0) ;
				RateChange( 50,80, 0) ;

					Ptrn( 100,10) ;
					RateChange(100,40,25) ;
					Ptrn( 150,8) ;
					Ptrn( 150,9) ;
					RateChange(150,35,25) ;
				RateChange(200,40,30) ;
					Ptrn( 300,4) ;
					Ptrn( 300,5) ;
					Ptrn( 300,7) ;
				RateChange(300,35,25) ;
				RateChange(400,40,30) ;
				RateChange(500,60,0) ;
				RateChange(525,80,0) ;
				RateChange(550,90,0) ;
					Ptrn( 600, 1) ;
					Ptrn( 600, 2) ;
					Ptrn( 600, 3) ;
					Ptrn( 600, 6) ;
					RateChange(600,50,30) ;
				RateChange(700,50,35) ;
					Ptrn( 800,11) ;
					RateChange(800,40,40) ;
				RateChange(900,40,50) ;
				}
				else if( evnt == 2 )	RetBoss(BOSSIDX.ONIMASK) ;
				else if( evnt == 3 )	MidBoss(500,BOSSIDX.BENKEI) ;
		break ;

		case 5 :
				if( evnt == 0 )	RetLen(1500) ;
			else
				if( evnt == 1 )
				{
					// Tier 11 is unlocked from the start of stage 5: CHARM_HARD,
					// DOUBLE_EMPTY_NIGHTMARE and DOUBLE_BONFIRE_NIGHTMARE.
					Ptrn(   0,11) ;
				RateChange(  0,40,40) ;
				RateChange( 50,80, 0) ;
				RateChange(100,90, 0) ;
				RateChange(150,50,20) ;

					Ptrn( 200,7) ;
					Ptrn( 200,8) ;
					Ptrn( 200,9) ;
					RateChange(200,35,40) ;
				RateChange(300,50,20) ;
				RateChange(400,40,40) ;
				RateChange(500,80, 0) ;

					Ptrn( 600,10) ;
					Ptrn( 600,13) ;
					RateChange(600,40,40) ;
				RateChange(700,45,30) ;
					Ptrn( 800, 4) ;
					Ptrn( 800, 5) ;
					RateChange(800,35,40) ;
				RateChange(900,40,45) ;

				RateChange(1000,65, 0) ;
				RateChange(1050,85, 0) ;

					Ptrn(1100,12) ;
					RateChange(1100,40,40) ;
				RateChange(1200,45,40) ;

					Ptrn(1300, 1) ;
					Ptrn(1300, 2) ;
					Ptrn(1300, 3) ;
					Ptrn(1300, 6) ;
					RateChange(1300,40,50) ;
				RateChange(1400,45,45) ;
				}
				else if( evnt == 2 )	RetBoss(BOSSIDX.ONIMASK) ;
				else if( evnt == 3 )
				{
					MidBoss(500,BOSSIDX.BENKEI) ;
					MidBoss(1000,BOSSIDX.MIKO) ;
				}
		break ;
		
		case 6 :
				// This last stage is effectively endless, and StageToNext never moves past it. It
				// has no RateChange calls, so the rates stay at the 60 and 33 set by StageToNext
				// or SetStartStage on entering it.
				if( evnt == 0 )	RetLen(1000000) ;
			else
				if( evnt == 1 )
				{
					Ptrn(   0, 1) ;
					Ptrn(   0, 2) ;
					Ptrn(   0, 3) ;
					Ptrn(   0, 4) ;
					Ptrn(   0, 5) ;
					Ptrn(   0, 6) ;
					Ptrn(   0, 7) ;
					Ptrn(   0, 8) ;
					Ptrn(   0, 9) ;
					Ptrn(   0,10) ;
					Ptrn(   0,11) ;
					Ptrn(   0,12) ;
				}
				else if( evnt == 2 )	RetBoss(BOSSIDX.NONE) ;
				else if( evnt == 3 )	NoOnimask(500) ;
		break ;

		default :
			ret	= -1 ;
		break ;
		}

		return	ret ;
	}

	private void OnLevelData()
	{/////////////////////////////////////////////////////////////////////////////
	// 生成パターンをステージごとに登録する
	/////////////////////////////////////////////////////////
		OnStageEvent( _Stage, 1 ) ;
	}

	/// <summary>
	/// Builds the cumulative start distances by summing event-0 lengths until OnStageEvent returns
	/// -1. Without BossRun this gives 0, 300, 800, 1500, 2500, 4000 and 1004000, which is six
	/// stages.
	/// </summary>
	private void InitLevel()
	{/////////////////////////////////////////////////////////////////////////////
	// ステージの進行状態の初期化
	/////////////////////////////////////////////////////////
		int	ret	= 0 ;
		int	i	= 0 ;
		int	len	= 0 ;

		_LenStOfStage.Clear() ;
		_LenStOfStage.Add(len) ;	// 1ステージ目はここから
		while( ret >= 0 )
		{
			ret	= OnStageEvent( i, 0 ) ;
			if( ret < 0 )
			{
				break ;
			}
			len	+= ret ;
			_LenStOfStage.Add(len) ;

			i++ ;
		}
	}

	private	int	StageStartDist(int stage)
	{////////////////////////////////////////////////////////////////////////////////////////
	// ステージの開始距離を得る
	///////////////////////////////////////////
		return	_LenStOfStage[stage] ;
	}

	/// <summary>
	/// Distance run since the current stage began, clamped at 0 while the total distance is still
	/// below the stage start.
	/// </summary>
	private	int	CrntStageDist
	{
		get
		{///////////////////////////////////////////////
		// ステージ内の距離を得る
		///////////////////////////////////////
			int	len_top	= StageStartDist(_Stage) ;
			int distance = Ninja._Distance - len_top ;
			if( distance < 0 )
			{
				distance	= 0 ;
			}
			return	distance ;
		}
	}

	private	int	CrntStageLength
	{
		get
		{///////////////////////////////////////////
		// 現在ステージの長さを得る
		///////////////////////////////////////
			return OnStageEvent( _Stage, 0 ) ;
		}
	}

	/// <summary>
	/// Entries minus the leading zero: one per stage, 6 with the data above.
	/// </summary>
	private	int	TotalStage
	{
		get
		{///////////////////////////////////////////
		// 全ステージ数を得る
		///////////////////////////////////////
			return	_LenStOfStage.Count - 1 ;
		}
	}

	private	int	CrntStageBossIdx
	{
		get
		{//////////////////////////////////////////
		// 現在ステージのボスを得る
		////////////////////////////////////
			return	OnStageEvent( _Stage, 2 ) ;
		}
	}

	private	int	TestMidBossIDX
	{
		get
		{
			return	OnStageEvent( _Stage, 3 ) ;
		}
	}

	/// <summary>
	/// Stays on the last stage rather than running past the table. In every case it labels the next
	/// straight tile, restores the default rates and reports _Stage to SocialSvc.
	/// </summary>
	private	int	StageToNext()
	{
		if( _Stage < ( TotalStage - 1 ) )
		{
			_Stage++ ;
		}

		_WallStr = "STAGE-" + (_Stage + 1).ToString() ;

		_PtrnRateChangeDir	= 60 ;
		_PtrnRateNormal		= 33 ;
		SocialSvc.ReportAchievement( _Stage ) ;

		return	_Stage ;
	}

	/// <summary>
	/// The ground material must be cached before Init. Init's fade-in-only ChangeTheme runs its
	/// coroutine up to SetThemeState, which writes to _GroundMat, before StartCoroutine returns.
	/// </summary>
	void Awake()
	{
		_GroundRndr = _Ground.GetComponent<MeshRenderer>() ;
		_GroundMat	= _GroundRndr.sharedMaterial ;
		Init() ;
	}

	/// <summary>
	/// Places the seed tile at the origin, half a cube below a _BaseZ of 0, which every later
	/// GenerateTile call extends from. It also resets stage, boss and generator state. It appends
	/// to _List without emptying it; Release does that.
	/// </summary>
	public void Init ()
	{
		InitLevel() ;

		_BossParam.reset() ;
		_ThemeUpdated		= false ;
		_WallStr		= System.String.Empty ;
		_PtrnRateChangeDir	= 60 ;
		_PtrnRateNormal		= 33 ;

		_UpWeight			= 0;
		_EmptyWeight		= 0;
		_BaseZ				= 0.0f ;
		_ForceIDLEPattern	= 0 ;

		Vector3 pos = new Vector3(0, -0.5f, 0);
		GenerateTile(pos, Wall.TYPE.NORMAL, true);

		_ThemeUpdated	= false ;

		_CoinGen.len = 0 ;
		_AshigaruPattern = 0 ;

		_Stage	= 0 ;
		ChangeTheme( 0, true ) ;
	}

	/// <summary>
	/// DestroyCube lowers _CrntIdx once per removed tile, so it is set back to 0 afterwards.
	/// </summary>
	public void Release()
	{///////////////////////////////////////////////////////////
	// 足場の閉じ
	///////////////////////////////////
		while ( _List.Count > 0 )
		{
			DestroyCube() ;
		}
		_CrntIdx	= 0 ;

		Wall.Count	= 0 ;

		_Patterns.Clear() ;

		DestroyBoss() ;
	}

	/// <summary>
	/// Clamps stg into 0 to TotalStage-1 and places the runner dist steps into it. For example, stg
	/// 2 with dist 10 sets Ninja._Distance to 800 + 10 = 810 and theme 2.
	/// </summary>
	public	void	SetStartStage( int stg, int dist )
	{/////////////////////////////////////////
	// スタート時の設定
	/////////////////////////////////////
		if( stg >= TotalStage )
		{
			stg		= TotalStage - 1 ;
		}
		if( stg < 0 )
		{
			stg		= 0 ;
		}
		_Stage	= stg ;

		_PtrnRateChangeDir	= 60 ;
		_PtrnRateNormal		= 33 ;

		Ninja._Distance = _LenStOfStage[stg] + dist ;

		int	theme	= stg % 4 ;
		ChangeTheme( theme, true ) ;
	}

	/// <summary>
	/// Arms the boss only; the boss object appears later in AddPattern once five straight tiles
	/// have been laid. An index of -1 is ignored.
	/// </summary>
	public	void	SetBoss( int bossIdx, bool isMidBoss = false )
	{////////////////////////////////////////////////////////
	// ボスの設定
	//////////////////////////////
		if( bossIdx == -1 )
		{
			return ;
		}
		_BossParam.enable		= true ;
		_BossParam.idleCount	= 0 ;
		_BossParam.idx			= bossIdx ;
		_BossParam.isMidBoss	= isMidBoss ;
	}

	/// <summary>
	/// Spawns the armed boss half a unit above the given tile and stops the runner's distance
	/// counter while the fight lasts. The prefab must carry a Samurai component, which receives the
	/// tile and supplies the name shown on the HUD.
	/// </summary>
	private	void	CreateBoss( Wall wall )
	{///////////////////////////////////////////////////////////////
	// ボス出現
	//////////////////////////////////
		Vector3	pos	= wall.transform.position ;
		pos.y	+= 0.5f ;

		Ninja	ninja	= World._Instance._Ninja ;
		ninja._DisableDistance	= true ;

		// ボスを作る。
		GameObject	obj	= GameObject.Instantiate( _PrefabBoss[_BossParam.idx], pos, Quaternion.identity ) ;
		_BossParam.obj	= obj ;

		Samurai	samurai	= obj.GetComponent<Samurai>() ;
		samurai.OnCreate( wall ) ;
		
		HUD._Instance.SetBossState( LangPack.Get( obj.GetComponent<Samurai>()._NameIDX ) ) ;

		Setup.BGMPlay( World._Instance._BGM_Boss, true ) ;

		_BossParam.encount ++ ;	// 出現回数をカウント
	}

	/// <summary>
	/// Clears the boss state except encount and restores distance counting. With no boss object,
	/// only the state and HUD are reset.
	/// </summary>
	public	void	DestroyBoss()
	{/////////////////////////////////////////////////////////
	// ボス終了
	//////////////////////////////////
		Ninja	ninja		= World._Instance._Ninja ;

		_BossParam.enable		= false ;
		_BossParam.idleCount	= 0 ;
		_BossParam.idx			= -1 ;
		_BossParam.isMidBoss	= false ;
		ninja._DisableDistance	= false ;

		if( _BossParam.obj != null )
		{
			GameObject.Instantiate( Preference._Instance._EfctLanding,
							_BossParam.obj.transform.position,
							Quaternion.identity ) ;
			Destroy( _BossParam.obj ) ;
			_BossParam.obj	= null ;
		}
		HUD._Instance.SetBossState(null) ;
	}

	/// <summary>
	/// isMidBoss is read before DestroyBoss because DestroyBoss resets it. Only an end-of-stage
	/// boss advances the theme (wrapping after 4), moves to the next stage, forces 15 straight
	/// tiles and records the best encounter count. Both kinds switch back to the run music.
	/// </summary>
	public	void	OnDefeatBoss()
	{/////////////////////////////////////////////////////
	// ボス勝利時の処理
	//////////////////////////////////
		Ninja	ninja		= World._Instance._Ninja ;
		bool	isMidBoss	= _BossParam.isMidBoss ;

		// ボスを消す
		DestroyBoss() ;

		if( !isMidBoss )	// 終了ボス
		{
			// テーマ更新
			int	numTheme	= 4 ;
			int	nextTheme	= (_ThemeIdx + 1) % numTheme ;
			ChangeTheme(nextTheme) ;
			_ThemeUpdated = true ;

			// 次のステージに進める
			StageToNext() ;

			//--------------------------
			// 進行状態の初期化
			ninja.OnThemeUpdate() ;
			_ForceIDLEPattern	= 15 ;

			Setup.PlayAtPoint( _BossDefeat, ninja.transform.position ) ;

			// 最高ボス出現回数を記録する
			uint	max	= (uint)_BossParam.encount ;
			if( max > SocialSvc._GameData.data.max_boss_encounter )
			{
				SocialSvc._GameData.data.max_boss_encounter	= max	;
				SocialSvc.SaveGameData() ;
				Debug.Log(" - Boss Encount MAx = " + max.ToString() ) ;
			}
		}
	
		Setup.BGMPlay( World._Instance._BGM_Run, true ) ;
	}

	/// <summary>
	/// Instantiates the wall prefab at pos, lets it set itself up with the shared coin state,
	/// parents it under this object and appends it to _List.
	/// </summary>
	private Wall GenerateTile(Vector3 pos, Wall.TYPE _type, bool right, object data = null)
	{/////////////////////////////////////////////////////////////////////////////////////////////////////
	// 引数で指定したタイルを生成（主に初期化向け）
	// type		: 足場の種類
	// right	: true = 右足場, false = 左足場
	//	data	: 足場に渡すデータ(火柱の場合は消えるまでの時間)
	/////////////////////////////////////////////////
		GameObject cube		= Instantiate(_PrefabWall, pos, Quaternion.identity) ;
		Wall wall = cube.GetComponent<Wall>();
		wall.OnCreate( _type, right, _CoinGen, data ) ;
		cube.transform.SetParent(transform);

		_List.Add(wall);

		return	wall ;
	}

	/// <summary>
	/// Appends the next tile one unit from the last one: along +x when right, along +z otherwise,
	/// at height _BaseZ minus half a cube. It returns null on an empty list, so the seed tile from
	/// Init must exist.
	/// </summary>
	private Wall GenerateTile( Wall.TYPE _type, bool right, object data = null)
	{////////////////////////////////////////////////////////////////////////////////////////////
	// ステージ自動生成用
	/////////////////////////////////////////////
		int idx	= _List.Count - 1 ;
		if( idx < 0 )
		{
			return	null ;
		}

		// 最後のタイルをモデルを変更する.
		SetLastTileModel( right ) ;

		Transform prev = _List[idx].transform;
		Vector3 pos   = prev.position;

		// 足場追加
		if( right == true )
		{
			pos	+= Vector3.right ;
		}
		else
		{
			pos	+= Vector3.forward ;
		}

		pos.y	= _BaseZ - (_CubeSize * 0.5f) ;

		bool	enableCoin	= (_type == Wall.TYPE.EMPTY) ;

		// Wall作成
		Wall	newWall	= GenerateTile( pos, _type, right, data ) ;

		// Adds to the run distance the number of tiles from the current tile to the new one. With
		// _CrntIdx 3 and 9 tiles after the add, the new tile is 5 ahead and gets distance + 5.
		int distance = Ninja._Distance + (_List.Count - _CrntIdx - 1);
		newWall.SetDistance( distance ) ;
		
		// ベスト距離なら旗を立てる
		uint rec = SocialSvc._GameData.data.record;
		// A best-distance flag is placed only during play, only when a record is stored, and only
		// on the tile whose distance equals it.
		if( rec > 0 && World._Instance._State == World.STATE.PLAY && rec == distance ){
			GameObject be = GameObject.Instantiate( _PrefabBestFlag, Vector3.zero, Quaternion.identity);
			
			// Wallの子にして 表示用の Prefabをインスタンス
			be.transform.SetParent( newWall.transform );
			be.transform.localPosition = new Vector3(0,0.5f,0);
			
			// Wallに情報を保存
			newWall.bestflag = be;
		}

		return	newWall;
	}

	/// <summary>
	/// Removes the oldest tile; callers must ensure _List is not empty.
	/// </summary>
	private void DestroyCube()
	{/////////////////////////////////////////////////////
	// 足場を消す
	///////////////////////////////////
		Wall wall	= _List[0] ;
		_List.RemoveAt( 0 );
		wall.OnRelease();

		_CrntIdx--;
	}

	/// <summary>
	/// Returns the first tile within half a unit of pos on x and z, ignoring height, or -1 if there
	/// is none.
	/// </summary>
	public int GetWallTileIdxByPos(Vector3 pos)
	{/////////////////////////////////////////////////////////////////////
	// 指定の座標のWallタイルを参照する
	///////////////////////////////////////
		int	mi = _List.Count ;
		for( int i = 0; i < mi; ++i )
		{
			Wall wall = _List [i];
			Vector3 wl_pos = wall.transform.position;

			if (Mathf.Abs(wl_pos.x - pos.x) > 0.5f)
			{
				continue;
			}
			
			if (Mathf.Abs(wl_pos.z - pos.z) > 0.5f)
			{
				continue;
			}
			
			return i;
		}

		return -1;
	}
	
	public Wall GetWallTile(int list_idx)
	{////////////////////////////////////////////////////////////////////////
	// 指定の要素番目のWallは何か
	//////////////////////////////////////
		if( list_idx < 0 )		return null;
		if( list_idx >= _List.Count ) return null;
		
		return _List[list_idx];
	}

	/// <summary>
	/// Returns false once pos is more than half a cube from the current tile on x or z. On an EMPTY
	/// tile it returns true only at the far edge, at least 0.475 along the next tile's direction.
	/// It reads the next tile, so one must exist.
	/// </summary>
	public bool IsCrntTileSafe(Vector3 pos)
	{////////////////////////////////////////////////
		Wall		wall	= _List[_CrntIdx] ;
		Transform	tr		= wall.transform ;
		Vector3		dt		= pos - tr.position ;
		float		dist	= _CubeSize * 0.5f ;
		if( Mathf.Abs( dt.x ) > dist )	return	false ;
		if( Mathf.Abs( dt.z ) > dist )	return	false ;

		///////////////////////////////
		// 空タイル上で端にいるか
		///////////////////////////////
		if( wall.IsEmpty() )
		{
			Wall	next	= _List[_CrntIdx+1] ;
			float	cast	= dt.z ;
			if( next.is_right )
			{
				cast	= dt.x ;
			}
			if( cast >= 0.475f )
			{
				return	true ;
			}
			return	false ;
		}
		return	true ;
	}

	/// <summary>
	/// Height of the current tile's top surface.
	/// </summary>
	public float GetCurrentBaseZ()
	{
		Transform tr = _List[_CrntIdx].transform;
		return tr.position.y + (_CubeSize * 0.5f);
	}
	
	public ulong GetCurrentTileSeq()
	{
		Wall wall = _List[_CrntIdx] ;
		return wall.seq ;
	}

	public Wall	GetCurrentTile()
	{
		return _List[_CrntIdx];
	}

	public Wall	GetNextTile()
	{
		return _List[_CrntIdx+1] ;
	}
	
	/// <summary>
	/// Skips EMPTY and BONFIRE tiles ahead of the current one. If every remaining tile is one of
	/// those, it falls back to the very next tile.
	/// </summary>
	private int GetNextSafeTileIdx() 
	{
		int	mi = _List.Count ;
		for( int	i = _CrntIdx + 1; i < mi; i++ )
		{
			Wall wall			= _List[i];
			Wall.TYPE type		= wall.GetType();
			if (type == Wall.TYPE.EMPTY ) continue;
			if (type == Wall.TYPE.BONFIRE ) continue;
			return i;
		}
		return _CrntIdx + 1;
	}
	
	/// <summary>
	/// right is the direction of the tile after the safe one, which is where the path continues;
	/// that tile must exist in _List.
	/// </summary>
	public Wall GetNextSafeTileAndDir(out bool right) 
	{
		int idx	= GetNextSafeTileIdx();
		right	= (_List[idx+1].is_right) ;
		return _List[idx] ;
	}

	/// <summary>
	/// Moves _CrntIdx on once the position has passed half a cube along the next tile's direction,
	/// schedules the tile just left for destruction after 2 seconds, and returns true; otherwise it
	/// returns false. Nothing happens while the current tile is the last one.
	/// </summary>
	public bool UpdateCurrentIDX(Transform tr) 
	{////////////////////////////////////////////////////////////////////////////
	// 秒首タイルの更新
	//////////////////////////////////////
		bool		ret		= false ;
		if( _CrntIdx < ( _List.Count - 1 ) )
		{
			Wall wall	= _List[_CrntIdx] ;
			float dist;
			if (_List[_CrntIdx+1].is_right) 
			{
				dist = wall.GetRightDist(tr.position);
			}
			else 
			{
				dist = wall.GetForwardDist(tr.position);
			}

			if( dist >= (_CubeSize * 0.5f) )
			{
				//------------------------
				// 足場へ入った
				wall.SetDestroy( 2.0f ) ;
				_CrntIdx++;	// 現在足場idxを更新
				ret	= true ;

				wall	= _List[_CrntIdx] ;
				wall.OnTileEnter() ;

				Ninja.CrntWallSeq = wall.seq ;
				
				int	dist_now	= Ninja._Distance ;
				// No boss checks are made at a total distance of 0.
				if( dist_now != 0 )
				{
					// The final boss is armed exactly 6 steps before the stage length: at 294 into
					// the 300-step stage 1, or at 19 into a 25-step BossRun stage.
					if( ( CrntStageDist == CrntStageLength - 1 - 5 ) )	// ステージクリアまで5歩未満ならボス
					{
						SetBoss( CrntStageBossIdx, false ) ;
					}
					else
					{
						// Otherwise, any mid boss scheduled for this exact in-stage distance is
						// armed.
						int	idx	= TestMidBossIDX ;
						if( idx >= 0 )	// テストmidboss
						{
							SetBoss( idx, true ) ;
						}
					}
				}
			}
		}
		return ret ;
	}
	
	private Wall GetLastTile()
	{/////////////////////////////////////////////////////////////
	// 最後の要素を取り出す
	/////////////////////////////////
		return	_List[_List.Count - 1] ;
	}

	/// <summary>
	/// Gives the current last tile a corner model (1) when the new tile turns, rotated 0 if the
	/// last tile went right and 180 otherwise. If the new tile does not turn, it gets a straight
	/// model (0), rotated 0 or 90. Models come from the current theme, so tiles laid after
	/// ChangeTheme use the new theme at once.
	/// </summary>
	private void SetLastTileModel( bool crnt_is_right )
	{
		Wall	wall	= GetLastTile();
		float	rot	= 0.0f ;
		int		model_type	= 0 ;
		bool	prd			= crnt_is_right ;
		bool	nrd			= wall.is_right ;
		if( nrd != prd )
		{
			model_type	= 1 ;
			if( nrd )
			{
				rot	= 0.0f ;
			}
			else
			{
				rot	= 180.0f ;
			}
		}
		else
		{
			model_type	= 0 ;
			if( nrd )
			{	
				rot	= 0.0f ;
			}
			else
			{
				rot	= 90.0f ;
			}
		}
		wall.SetModel( _Theme[_ThemeIdx].Tiles[ model_type ], rot, model_type ) ;
	}

	/// <summary>
	/// Chooses one pattern and appends its tiles. A roll first picks a straight tile, a turn or a
	/// random _Patterns entry by the current rates. Overrides then apply in order: a straight tile
	/// before 5 steps or when not playable, the tutorial at exactly 5, and straight tiles while a
	/// boss is armed or after a win. Only if none of those apply is there a 1 in 5 chance to start
	/// a coin run.
	/// </summary>
	private	void	AddPattern()
	{//////////////////////////////////////////////////////////////
	// 生成パターンの追加処理
	///////////////////////////////////
		GetPatternLimit() ;

		PATTERN	ptrn	= PATTERN.CHANGE_DIR ;
		int	nDist = Ninja._Distance ;
		bool cur_r		= GetLastTile().is_right;	//前の足場生成方向取得
		bool	playable	= World.OnPlayable() ;
		bool	sub_r		= (UnityEngine.Random.Range( 0, 2 ) == 0) ;
		int	r		= UnityEngine.Random.Range( 0, 100 ) ;
		int range	= _Patterns.Count ;
		// Share for a straight tile. With the default 60 and 33, num is 7, so r 0 to 7 (8%) gives
		// IDLE, 8 to 67 (60%) a turn, and 68 to 99 (32%) a pattern.
		int	num		= 100 - _PtrnRateChangeDir - _PtrnRateNormal ;
		
		if( r <= num )
		{
			ptrn	= PATTERN.IDLE ;
		}
		else
		if( r <= ( num + _PtrnRateChangeDir ) )
		{
			ptrn	= PATTERN.CHANGE_DIR ;
		}
		else
		{
			if( range == 1 )
			{
				ptrn	= PATTERN.CHANGE_DIR ; 
			}
			else
			{
				// Random.Range with ints excludes its upper bound, so this picks indices 1 to
				// range-1 and never the CHANGE_DIR entry at 0.
				ptrn = _Patterns[UnityEngine.Random.Range(0, range-1) + 1];
			}
		}

		// These checks use the total distance, while the stage script uses the distance within the
		// stage.
		if (!playable || nDist < 5)		// スタート時は一本道 = IDLE
		{
			ptrn = PATTERN.IDLE;
		}
		else
		if( Tutorial._Enable && ( nDist == 5 ) )	// チュートリアル初回
		{
			ptrn	= PATTERN.TUTORIAL ;
		}
		else
		if( _BossParam.enable )
		{
			ptrn  = PATTERN.IDLE ;	// ボス戦中は一本道
			// Counted before the switch, so the fifth pass through this branch after SetBoss lays
			// the tile that CreateBoss uses; later counts pass 5 and spawn nothing more.
			_BossParam.idleCount ++ ;
		}
		else
		if( _ForceIDLEPattern > 0 )		// ボス勝利後強制休憩
		{
			_ForceIDLEPattern	-= 1 ;
			_CoinGen.len = 1 ;	// 金コインをセット
			ptrn	= PATTERN.IDLE ;	// 休憩中は一本道
		}
		else
		if( _CoinGen.len == 0 )
		{
			if( UnityEngine.Random.Range(0, 5) == 0 )
			{
				// Coin lane offset of -0.25, 0 or 0.25.
				_CoinGen.pos	= UnityEngine.Random.Range(-1, 2) * 0.25f;
				_CoinGen.len	= 1;
			}
		}
		
		switch (ptrn)
		{
		case PATTERN.IDLE:
		{
			Wall wl = GenerateTile( Wall.TYPE.NORMAL, cur_r ) ;
			// The pending label goes onto the first straight tile laid, turned 90 degrees when the
			// path runs along z.
			if( _WallStr.Length > 0 )
			{
				GameObject	text_tile = GameObject.Instantiate( _PrefabTextTile, Vector3.zero, Quaternion.identity ) ;
				text_tile.transform.SetParent( wl.transform ) ;
				text_tile.transform.localPosition	= Vector3.zero ;
				if( !cur_r )
				{
					text_tile.transform.localRotation	= Quaternion.Euler( 0.0f, 90.0f, 0.0f ) ;
				}
				TextMesh	tm	= text_tile.GetComponentInChildren<TextMesh>() ;
				tm.text	= _WallStr ;
				_WallStr	= string.Empty ;
			}
			if( _BossParam.idleCount == 5 ){
				// 一本道5つでボス登場
				CreateBoss( wl ) ;
			}
		}
		break;
		
		case PATTERN.ON_BOSS_DEFEAT:
			for( int i = 0; i < 10; i++ )
			{
				GenerateTile( Wall.TYPE.NORMAL, cur_r ) ;
			}
		break ;

		case PATTERN.CHANGE_DIR:
			// The only pattern that always turns; the others use the random sub_r, which may or
			// may not turn.
			GenerateTile( Wall.TYPE.NORMAL, !cur_r );
		break;

		case PATTERN.EMPTY:
			GenerateTile( Wall.TYPE.EMPTY, cur_r ) ;
			GenerateTile( Wall.TYPE.NORMAL, cur_r ) ;
		break;
		
		case PATTERN.BONFIRE:
			GenerateTile( Wall.TYPE.BONFIRE, cur_r ) ;
			GenerateTile( Wall.TYPE.NORMAL, cur_r ) ;
		break;
		
		case PATTERN.SHURIKEN:
		{
			GenerateTile(Wall.TYPE.SHURIKEN, sub_r);
			for( int i = 0; i < 3; i++ )
			{
				GenerateTile( Wall.TYPE.NORMAL, sub_r ) ;
			}
		}
		break;
		
		// The last tile turns away from sub_r.
		case PATTERN.SHURIKEN_HARD:
		{
			GenerateTile(Wall.TYPE.SHURIKEN, sub_r, new Wall.ShurikenGen( 1.0f, 1, 0 ) );
			GenerateTile( Wall.TYPE.NORMAL, sub_r );
			GenerateTile( Wall.TYPE.NORMAL, sub_r );
			GenerateTile( Wall.TYPE.NORMAL, !sub_r );
		}
		break;
		
		case PATTERN.CHARM:
		{
			GenerateTile(Wall.TYPE.CHARM, sub_r);
			for( int i = 0; i < 3; i++ )
			{
				GenerateTile(Wall.TYPE.NORMAL, sub_r);
			}
		}
		break;
		
		case PATTERN.CHARM_HARD:
		{
			GenerateTile(Wall.TYPE.CHARM, sub_r);
			for( int i = 0; i < 2; i++ )
			{
				GenerateTile( Wall.TYPE.NORMAL, sub_r ) ;
			}
		}
		break;
		
		case PATTERN.DAISHURIKEN:
			GenerateTile(Wall.TYPE.NORMAL, sub_r);
			GenerateTile(Wall.TYPE.DAISHURIKEN, sub_r);
			for( int i = 0; i < 7; i++ )
			{
				GenerateTile( Wall.TYPE.NORMAL, sub_r ) ;
			}
		break;
		
		case PATTERN.EMPTY_HARD:
			GenerateTile(Wall.TYPE.EMPTY, sub_r);
			GenerateTile(Wall.TYPE.NORMAL, sub_r);
		break;
		
		case PATTERN.BONFIRE_HARD:
			GenerateTile(Wall.TYPE.BONFIRE, sub_r);
			GenerateTile(Wall.TYPE.NORMAL, sub_r);
		break;
		
		case PATTERN.DOUBLE_EMPTY:
				GenerateTile(Wall.TYPE.EMPTY, cur_r);
				GenerateTile(Wall.TYPE.EMPTY, cur_r);
				GenerateTile(Wall.TYPE.NORMAL, cur_r);
				_AshigaruPattern-- ;
		break;
		
		case PATTERN.DOUBLE_BONFIRE:
				GenerateTile(Wall.TYPE.BONFIRE, cur_r);
				GenerateTile(Wall.TYPE.BONFIRE, cur_r);
				GenerateTile(Wall.TYPE.NORMAL, cur_r);
				_AshigaruPattern-- ;
		break;
		
		case PATTERN.DOUBLE_SHURIKEN:
			GenerateTile(Wall.TYPE.SHURIKEN, sub_r, new Wall.ShurikenGen( 1.0f, 2, 0 ) );
			GenerateTile(Wall.TYPE.SHURIKEN, sub_r, new Wall.ShurikenGen( 1.2f, 0, 0 ) );
			GenerateTile(Wall.TYPE.NORMAL, sub_r);
			GenerateTile(Wall.TYPE.NORMAL, sub_r);
			_AshigaruPattern-- ;
		break;

		case PATTERN.DOUBLE_EMPTY_HARD:
			GenerateTile(Wall.TYPE.EMPTY, sub_r);
			GenerateTile(Wall.TYPE.EMPTY, sub_r);
			GenerateTile(Wall.TYPE.NORMAL, sub_r);
			_AshigaruPattern-- ;
		break;
		
		case PATTERN.DOUBLE_BONFIRE_HARD:
			GenerateTile(Wall.TYPE.BONFIRE, sub_r);
			GenerateTile(Wall.TYPE.BONFIRE, sub_r);
			GenerateTile(Wall.TYPE.NORMAL, sub_r);
			_AshigaruPattern-- ;
		break;

		// NIGHTMARE variants land on a tile turned away from the hazard's direction.
		case PATTERN.EMPTY_NIGHTMARE:
			GenerateTile(Wall.TYPE.EMPTY, sub_r);
			GenerateTile(Wall.TYPE.NORMAL, !sub_r);
		break;
		
		case PATTERN.BONFIRE_NIGHTMARE:
			GenerateTile(Wall.TYPE.BONFIRE, sub_r);
			GenerateTile(Wall.TYPE.NORMAL, !sub_r);
			GenerateTile(Wall.TYPE.NORMAL, !sub_r);
			_AshigaruPattern-- ;
		break;
		
		case PATTERN.DOUBLE_EMPTY_NIGHTMARE:
			GenerateTile(Wall.TYPE.EMPTY, sub_r);
			GenerateTile(Wall.TYPE.EMPTY, sub_r);
			GenerateTile(Wall.TYPE.NORMAL, !sub_r);
		break;
		
		case PATTERN.DOUBLE_BONFIRE_NIGHTMARE:
			GenerateTile(Wall.TYPE.BONFIRE, sub_r);
			GenerateTile(Wall.TYPE.BONFIRE, sub_r);
			GenerateTile(Wall.TYPE.NORMAL, !sub_r);
		break;

		// HELL variants lay the second hazard in the opposite direction to the first, then three
		// tiles back in sub_r.
		case PATTERN.DOUBLE_EMPTY_HELL:
			GenerateTile(Wall.TYPE.EMPTY, sub_r);
			GenerateTile(Wall.TYPE.EMPTY, !sub_r);
			GenerateTile(Wall.TYPE.NORMAL, sub_r);
			GenerateTile(Wall.TYPE.NORMAL, sub_r);
			GenerateTile(Wall.TYPE.NORMAL, sub_r);
		break;
		
		case PATTERN.DOUBLE_BONFIRE_HELL:
			GenerateTile(Wall.TYPE.BONFIRE, sub_r);
			GenerateTile(Wall.TYPE.BONFIRE, !sub_r);
			GenerateTile(Wall.TYPE.NORMAL, sub_r);
			GenerateTile(Wall.TYPE.NORMAL, sub_r);
			GenerateTile(Wall.TYPE.NORMAL, sub_r);
		break;

		case PATTERN.COMPLEX:
			GenerateTile(Wall.TYPE.NORMAL, sub_r);
			if(UnityEngine.Random.Range(0, 2) == 0)
			{
				GenerateTile(Wall.TYPE.BONFIRE, sub_r);
				GenerateTile(Wall.TYPE.EMPTY, sub_r);
			}
			else
			{
				GenerateTile(Wall.TYPE.EMPTY, sub_r);
				GenerateTile(Wall.TYPE.BONFIRE, sub_r);
			}
			GenerateTile(Wall.TYPE.NORMAL, sub_r);
		break;
		
		case PATTERN.COMPLEX_NIGHTMARE:
			if(UnityEngine.Random.Range(0, 2) == 0)
			{
				GenerateTile(Wall.TYPE.BONFIRE, sub_r);
				GenerateTile(Wall.TYPE.EMPTY, sub_r);
			}
			else
			{
				GenerateTile(Wall.TYPE.EMPTY, sub_r);
				GenerateTile(Wall.TYPE.BONFIRE, sub_r);
			}
			GenerateTile(Wall.TYPE.NORMAL, !sub_r);
		break;
		
		case PATTERN.ASHIGARU:
			AddAshigaruPattern( sub_r, 2, Ashigaru.TYPE.NORMAL ) ;
			_AshigaruPattern++ ;
		break;
		
		case PATTERN.ASHIGARU_SPEAR:
			AddAshigaruPattern( sub_r, 2, Ashigaru.TYPE.SPEAR ) ;
			_AshigaruPattern++ ;
		break;

		case PATTERN.UPSTAIR:
			_BaseZ	+= _CubeSize ;
			GenerateTile( Wall.TYPE.NORMAL, cur_r ) ;
			GenerateTile( Wall.TYPE.NORMAL, cur_r ) ;
		break ;
		
		case PATTERN.TUTORIAL:
			AddTutorialPattern() ;
		break ;
		}
		
		// One coin-run step is used per AddPattern call, however many tiles it laid.
		if (_CoinGen.len > 0) _CoinGen.len--;
	}

	/// <summary>
	/// Lays a plain tile, the enemy tile, region-1 plain tiles and a closing tile, then reparents
	/// the enemy to the closing tile; with region 2 that is 4 tiles. Returns the enemy's Ashigaru
	/// component.
	/// </summary>
	private	Ashigaru	AddAshigaruPattern( bool dir, int region, Ashigaru.TYPE ash_type )
	{
		// 足軽ステージの生成
		// １個置きのパターン
		GenerateTile( Wall.TYPE.NORMAL, dir ) ;	// ダミー
		Transform	ashigaru	= null ;
		if( ash_type == Ashigaru.TYPE.SPEAR )
		{
			ashigaru	= GenerateTile( Wall.TYPE.ASHIGARU_SPEAR, dir, 2 ).obstacle.transform ;
		}
		else
		{
			ashigaru	= GenerateTile( Wall.TYPE.ASHIGARU, dir, 2).obstacle.transform ;
		}
		for( int i = 0; i < region - 1; i++ )
		{
			GenerateTile( Wall.TYPE.NORMAL, dir ) ;
		}
		Wall nspace = GenerateTile( Wall.TYPE.NORMAL, dir );	// ダミー
		ashigaru.SetParent( nspace.transform ) ;
		return	ashigaru.GetComponent<Ashigaru>() ;
	}

	/// <summary>
	/// Lays a fixed scripted run of 36 tiles: seven straight tiles with a text tile on the fifth,
	/// then a single gap, a bonfire, a stationary ashigaru, a double gap and another gap, ending in
	/// straight tiles.
	/// </summary>
	private	void	AddTutorialPattern()
	{
		int idx;
		for(idx = 0; idx < 7; idx++)
		{
			GenerateTile(Wall.TYPE.NORMAL, true);//方向転換する
		}
		// The fifth of the seven tiles just laid.
		Wall	wall	= _List[_List.Count-3] ;
		GameObject	text_tile = GameObject.Instantiate( _PrefabTextTile, Vector3.zero, Quaternion.identity ) ;
		text_tile.transform.SetParent( wall.transform ) ;
		text_tile.transform.localPosition	= Vector3.zero ;
		GenerateTile(Wall.TYPE.NORMAL, false);
		GenerateTile(Wall.TYPE.NORMAL, false);
		GenerateTile(Wall.TYPE.NORMAL, true);
		GenerateTile(Wall.TYPE.NORMAL, true);
		GenerateTile(Wall.TYPE.NORMAL, true);
		GenerateTile(Wall.TYPE.EMPTY, true);
		GenerateTile(Wall.TYPE.NORMAL, true);
		GenerateTile(Wall.TYPE.NORMAL, true);
		GenerateTile(Wall.TYPE.BONFIRE, false);
		GenerateTile(Wall.TYPE.NORMAL, false);
		GenerateTile(Wall.TYPE.NORMAL, false);
		Ashigaru	ashigaru	= AddAshigaruPattern(false, 2, Ashigaru.TYPE.NORMAL);
		ashigaru.SetSpeed( 0.0f ) ;
		GenerateTile(Wall.TYPE.EMPTY, false);
		GenerateTile(Wall.TYPE.EMPTY, false);
		GenerateTile(Wall.TYPE.NORMAL, false);
		GenerateTile(Wall.TYPE.NORMAL, false);
		GenerateTile(Wall.TYPE.NORMAL, false);
		GenerateTile(Wall.TYPE.EMPTY, false);
		GenerateTile(Wall.TYPE.NORMAL, true);
		GenerateTile(Wall.TYPE.NORMAL, true);
		GenerateTile(Wall.TYPE.NORMAL, true);
		for(idx = 0; idx < 5; idx++)
		{
			GenerateTile(Wall.TYPE.NORMAL, true);
		}
	}

	/// <summary>
	/// Alternative pattern list keyed to total-distance thresholds rather than to the stage script.
	/// </summary>
	private	void	GetPatternLimit_DEMO()
	{///////////////////////////////////////////////////////////////////
		//生成できるパターンを制限
		//移動距離、足軽、などで制限を追加可能
		///////////////////////////////////////////////
		_Patterns.Clear();

		int	nDist	= Ninja._Distance  ;
		_Patterns.Add( PATTERN.CHANGE_DIR ) ;
		if (nDist >= 50) 
		{
			_Patterns.Add(PATTERN.EMPTY);
		}
		if (nDist >= 100) 
		{
			_Patterns.Add(PATTERN.BONFIRE);
		}
		if (nDist >= 150) 
		{
			_Patterns.Add(PATTERN.SHURIKEN);
		}
		if (nDist >= 250) 
		{
			_Patterns.Add(PATTERN.EMPTY_HARD);
			_Patterns.Add(PATTERN.BONFIRE_HARD);
			_Patterns.Add(PATTERN.SHURIKEN_HARD);
		}
		if (nDist >= 200) 
		{
			_Patterns.Add(PATTERN.DOUBLE_EMPTY);
			_Patterns.Add(PATTERN.DOUBLE_BONFIRE);
		}
		if (nDist >= 175) 
		{
			_Patterns.Add(PATTERN.ASHIGARU);
		}
		if (nDist >= 250) 
		{
			_Patterns.Add(PATTERN.CHARM);
		}
		if (nDist >= 250) 
		{
			_Patterns.Add(PATTERN.ASHIGARU_SPEAR);
		}
		if (nDist >= 700) 
		{
			_Patterns.Add(PATTERN.COMPLEX);
			_Patterns.Add(PATTERN.DOUBLE_SHURIKEN);
			_Patterns.Add(PATTERN.DOUBLE_EMPTY_HARD);
			_Patterns.Add(PATTERN.DOUBLE_BONFIRE_HARD);
		}
		if (nDist >= 800) 
		{
			_Patterns.Add(PATTERN.EMPTY_NIGHTMARE);
			_Patterns.Add(PATTERN.BONFIRE_NIGHTMARE);
		}
		if (nDist >= 1100) 
		{
			_Patterns.Add(PATTERN.DOUBLE_EMPTY_NIGHTMARE);
			_Patterns.Add(PATTERN.DOUBLE_BONFIRE_NIGHTMARE);
			_Patterns.Add(PATTERN.COMPLEX_NIGHTMARE);
		}
		if (nDist >= 350) 
		{
			_Patterns.Add(PATTERN.DAISHURIKEN);
		}
		if (nDist >= 1500) 
		{
			_Patterns.Add(PATTERN.DOUBLE_EMPTY_HELL);
			_Patterns.Add(PATTERN.DOUBLE_BONFIRE_HELL);
		}
	}

	/// <summary>
	/// Appends all the given patterns once the total distance reaches dist.
	/// </summary>
	private	void	Add( int dist, params PATTERN[] ptrns )
	{
		if( Ninja._Distance < dist )
		{
			return ;
		}
		for( int	i = 0 ; i < ptrns.Length ; i++ )
		{
			_Patterns.Add( ptrns[i] ) ;
		}
	}

	/// <summary>
	/// CHANGE_DIR must sit at index 0 before the stage script appends tiers, because AddPattern's
	/// random pick starts at index 1.
	/// </summary>
	private	void	GetPatternLimit()
	{
		int	nDist	= Ninja._Distance  ;
		_Patterns.Clear() ;

		_Patterns.Add( PATTERN.CHANGE_DIR ) ;

		OnLevelData() ;
	}

	private void Update()
	{
		if( World.GetPause() )
		{//////////////////////////////////
		// ポーズ中は処理しない
		/////////////////////////////
			return ;
		}

		int tileCount	= _List.Count ;
		int next_count	= tileCount - _CrntIdx - 1 ;
		// This equals _CrntIdx. With 12 tiles and _CrntIdx 6, 5 tiles lie ahead and 6 behind, so
		// with both limits at 5 nothing is added and one tile is destroyed.
		int back_count	= tileCount - next_count - 1 ;
		if( World._Instance._State == World.STATE.GAMEOVER )
		{
			//なにもしない
		}
		else
		{
			// At most one pattern is added and one tile destroyed per frame. Neither happens after
			// game over, but the theme fade below keeps running.
			if(next_count < _FowardN)
			{
				// 新しい足場を生成.
				AddPattern() ;
			}

			if(back_count > _BackN)
			{
				DestroyCube() ;
			}
		}

		OnThemeThread() ;
	}

	public	void	OnGameOver()
	{////////////////////////////////////////////////
	// ゲームオーバー。足場を崩壊させる
	///////////////////////////////////////
		_GameOverIdx = _CrntIdx ;

		StartCoroutine( WaitWallDestroy() ) ;
	}

	/// <summary>
	/// Each level waits 0.2 seconds, gives one tile 0.75 seconds to break and recurses for the
	/// next, so tiles fall one after another from the current tile forward. It stops early if the
	/// state leaves GAMEOVER. DestroyBoss runs as each level finishes, deepest first.
	/// </summary>
	IEnumerator WaitWallDestroy() 
	{
		yield return new WaitForSeconds(0.2f);
		int	count	= _List.Count ;
		if( ( _GameOverIdx < count ) && ( World._Instance._State == World.STATE.GAMEOVER ) )
		{
			_List[_GameOverIdx].SetDestroy( 0.75f ) ;
			_GameOverIdx++ ;
			if( _GameOverIdx < count )
			{
				yield return StartCoroutine( WaitWallDestroy() ) ;
			}

			DestroyBoss() ;
		}
	}

	//		背景関係
	public	void	ChangeTheme( int next_idx, bool fadein_only = false )
	{////////////////////////////////////////////////////////////////////////
	// テーマ変更
	/////////////////////////////////////
		_ThemeIdx	= next_idx ;
		StartCoroutine( OnChangeTheme(fadein_only) ) ;
	}

	/// <summary>
	/// Unless fading in only, fades the ground out and waits about one second until OnThemeThread
	/// returns the state to IDLE. It then applies the ground, the light colour and the target light
	/// rotation, starts the rotation from the light's current one, and begins the fade in.
	/// </summary>
	private	IEnumerator	OnChangeTheme( bool fadein_only )
	{
		if( !fadein_only )
		{
			SetThemeState( THEME_STATE.FADEOUT ) ;
			while( _ThemeState == THEME_STATE.FADEOUT )
			{
				yield return null ;
			}
		}
		RailTheme	tm = _Theme[_ThemeIdx] ;
		if( tm.GroundTex == null )
		{
			_Ground.SetActive( false );
		}
		else
		{
			_Ground.SetActive( true );
			_Ground.GetComponent<Ground>().Init( tm.GroundTex, tm.GroundParam) ;
		}
		
		_Light.color	= tm.LightColor ;
		_LightStQuat	= _Light.transform.rotation ;
		_LightEdQuat.eulerAngles	= tm.LightRotation ;
		
		SetThemeState( THEME_STATE.FADEIN ) ;
		_SakuraEffect.SetActive( _ThemeIdx == 3 ) ;
	}

	/// <summary>
	/// Every change resets the start time from which OnThemeThread measures fade progress.
	/// </summary>
	private	void	SetThemeState( THEME_STATE new_state )
	{
		switch( new_state )
		{
		case THEME_STATE.IDLE  :
		break ;

		case THEME_STATE.FADEIN  :
			// Fade in starts from 0 and fade out from 1. The material is the shared one, so every
			// renderer using it changes.
			_GroundMat.SetFloat("_Fade",0.0f);
		break ;

		case THEME_STATE.FADEOUT  :
			_GroundMat.SetFloat("_Fade",1.0f);
		break ;
		}
		_ThemeStTime	= Time.time ;
		_ThemeState	= new_state ;
	}

	/// <summary>
	/// Fade in lasts 2 seconds because the elapsed time is halved; it ramps _Fade from 0 to 1 and
	/// slerps the light. Fade out lasts 1 second and ramps from 1 to 0. On finishing, each snaps to
	/// its end values and returns to IDLE.
	/// </summary>
	private	void	OnThemeThread()
	{///////////////////////////////////////////////////////////////
	// ライティング、背景のフェード処理
	///////////////////////////////////
		float	betw	= Time.time - _ThemeStTime ;
		switch( _ThemeState )
		{
		case THEME_STATE.FADEIN:
			betw	*= 0.5f ;
			if( betw < 1.0f )
			{
				_GroundMat.SetFloat("_Fade",betw);
				_Light.transform.rotation	= Quaternion.Slerp( _LightStQuat, _LightEdQuat, betw ) ;
			}
			else
			{
				SetThemeState( THEME_STATE.IDLE ) ;
				_GroundMat.SetFloat("_Fade",1.0f);
				_Light.transform.rotation	= _LightEdQuat ;
			}
		break ;

		case THEME_STATE.FADEOUT:
			if( betw < 1.0f )
			{
				_GroundMat.SetFloat("_Fade",1.0f - betw);
			}
			else
			{
				SetThemeState( THEME_STATE.IDLE ) ;
				_GroundMat.SetFloat("_Fade",0.0f);
			}
		break ;
		}

		if( Input.GetKeyUp(KeyCode.M))
		{
			// The M key steps through theme indices 0 to 4 with a full fade.
			int	next	= (_ThemeIdx + 1) % 5 ;
			ChangeTheme( next ) ;
		}
	}
};
