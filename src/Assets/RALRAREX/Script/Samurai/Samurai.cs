/*
 * Base boss that stays at a target distance from the ninja along one axis and switches sides
 * between short idle pauses. SetState and FixedUpdate form a timed state machine that subclasses
 * extend. OnMoveThread sets the speed, and trigger hits pick between attacking the ninja and
 * taking damage. Damage updates the shared HUD gauge, and death reports the defeat to the rails
 * after a second.
 */
using UnityEngine;

public class Samurai : MonoBehaviour {
    protected enum STATE {
        IDLE,
        MOVE,
        MOVE_SQUASHED,
        ATTACK,
        ATTACK_SHOT,
        ATTACK_EARTHQUAKE,
        DIE
    }
    protected const float FR_DEGREE = 180.0f;
    protected const float FF_DEGREE = 90.0f;

    public LangPack.TYPE _NameIDX;
    public Animator _Anim;
    protected AshigaruModel _ModelScript;
    public float
        _FowardDist = 2.5f,
        _BackwardDist = -2.5f,
        _TgDist = 2.5f,
        _MaxSpeedRatio = 1.0f,
        _SpeedFxRatio = 1.0f;
    /// <summary>
    /// DEG_UNIT is the yaw used when facing forward along _V_DIR. _DiffDist is how far the boss is
    /// from its target distance, and OnMoveThread updates it each step.
    /// </summary>
    protected float 
        DEG_UNIT = FR_DEGREE,
        _TgDeg, _Deg, _StateStTime, _DiffDist;
    protected Vector3 _V_DIR = Vector3.right;
    protected int _HP = 3;
    public int _HPMax = 300;
    Rigidbody _Rig;
    protected STATE _State;
    protected Vector3 _Velocity = Vector3.zero;
    public AudioClip _SE_Die;
    public GameObject _Shadow;

    /////////////////////////////////////////
    protected virtual void Awake() {
        // The starting _HP of 3 is replaced by _HPMax here, so the gauge starts full.
        _HP = _HPMax;
        SetHPGauge();
        _Rig = GetComponent<Rigidbody>();
        _ModelScript = _Anim.GetComponent<AshigaruModel>();
    }

    /// <summary>
    /// Must be called after spawning. It picks the axis and base yaw from the wall (right walls use
    /// 180 degrees along X, others 90 along Z), then forces MOVE toward _TgDist.
    /// </summary>
    public void OnCreate(Wall wall) {
        if (wall.is_right) {
            DEG_UNIT = FR_DEGREE;
            _V_DIR = Vector3.right;
        } else {
            DEG_UNIT = FF_DEGREE;
            _V_DIR = Vector3.forward;
        }
        _TgDeg = _Deg = DEG_UNIT;
        SetState(STATE.MOVE, _TgDist, true);
    }

    /// <summary>
    /// A repeated state is ignored unless force is set. MOVE casts param to float and ATTACK casts
    /// it to Ninja, so those callers must pass that type. Every accepted change records the state
    /// and its start time, which the timers in FixedUpdate use.
    /// </summary>
    protected virtual void SetState(STATE new_state, object param = null, bool force = false) {
        if (force == false && new_state == _State) {
            return;
        }
        switch (new_state) {
        case STATE.IDLE:
            break;
        case STATE.MOVE:
            _TgDist = (float)param;
            _Anim.CrossFade("Walk", 0.2f);
            break;
        case STATE.MOVE_SQUASHED:
            _Anim.CrossFade("Walk_Squashed", 0.1f);
            World._Instance.SetCamVibForce(0.0f, 0.3f);
            Setup.PlayAtPoint(_SE_Die, transform.position);
            break;
        case STATE.ATTACK:
            _Anim.CrossFade("SpearSwing", 0.1f);
            Ninja ninja = (Ninja)param;
            ninja.SetState(Ninja.STATE.STUN, new Ninja.STUN_DATA(_TgDeg, transform));
            break;
        case STATE.DIE:
            _Anim.CrossFade("Die_Squashed", 0.1f);
            World._Instance.SetCamVibForce(0.4f, 0.75f);
            Setup.PlayAtPoint(_SE_Die, transform.position);
            break;
        }
        _State = new_state;
        _StateStTime = Time.time;
    }

    protected void OnMoveThread() {
        var ninja = World._Instance._Ninja;
        // 닌자와의 거리 계산
        float ninja_dist = Vector3.Dot(transform.position - ninja.transform.position, _V_DIR);
        _DiffDist = ninja_dist - _TgDist;
        float minimum = _MaxSpeedRatio * ninja._Speed;
        // 닌자 고유속도 +- atan(ax)
        float speed = ninja._Speed - minimum * Mathf.Atan(_SpeedFxRatio * _DiffDist) / 1.5707964f; 
        _Velocity = speed * _V_DIR;
        transform.position += _Velocity;
        // The yaw moves halfway to the target each step, so turns ease in instead of snapping.
        _Deg += (_TgDeg - _Deg) * 0.5f; 
        transform.eulerAngles = new Vector3(0.0f, _Deg, 0.0f);
        if (_Rig != null) {
            _Rig.velocity = _Velocity;
        }
    }

    protected virtual void FixedUpdate() {
        switch (_State) {
        case STATE.IDLE:
            OnMoveThread();
            // 방향 회전
            if (_TgDist > 0) {
                _TgDeg = DEG_UNIT;  // 0도
            } else {
                _TgDeg = (DEG_UNIT + FR_DEGREE) % 360;    // 180도
            }
            // After one second of idling the target flips sign, so 2.5 becomes -2.5 and the boss
            // crosses to the ninja's other side.
            if (Time.time - _StateStTime > 1.0f) {
                // 왔다갔다 패턴!!
                SetState(STATE.MOVE, -_TgDist);
            }
            break;
        case STATE.ATTACK_SHOT:
            OnMoveThread();
            break;
        case STATE.MOVE:
            OnMoveThread();
            // Within 0.1 units of the target the boss stops to idle. MOVE_SQUASHED instead resumes
            // MOVE toward the same target.
            if (Mathf.Abs(_DiffDist) < 0.1f) {
                SetState(STATE.IDLE);
            }
            break;
        case STATE.MOVE_SQUASHED:
            OnMoveThread();
            if (Mathf.Abs(_DiffDist) < 0.1f) {
                SetState(STATE.MOVE, _TgDist);
            }
            break;
        case STATE.ATTACK:
            // The attack state lasts two thirds of a second before the boss walks back toward its
            // target distance.
            if (Time.time - _StateStTime > 0.66666667f) {
                SetState(STATE.MOVE, _TgDist);
            }
            break;
        case STATE.DIE:
            // After more than a second in DIE it reports the defeat to the rails.
            if (Time.time - _StateStTime > 1.0f) {
                OnRelease();
            }
            break;
        }
    }
    
    void Update() {
        if (Preference._EnableShadow) {
            if (_Shadow.activeSelf) {
                _Shadow.SetActive(false);
            }
        } else {
            if (_Shadow.activeSelf == false) {
                _Shadow.SetActive(true);
            }
        }
    }

    void OnDamaged(Ninja ninja) {
        // A double-jumped hit doubles the damage and spawns a coin worth 10. For example, attack
        // 50 on 300 HP leaves 200 and squashes the boss, while reaching 0 or below kills it.
        int dmg = ninja._AttackPoint;
        if (ninja._DoubleJumped) {
            dmg *= 2;
            Preference.CreateCoin(10);
        }
        _HP -= dmg;
        if (_HP <= 0) {
            SetState(STATE.DIE);
        } else {
            SetState(STATE.MOVE_SQUASHED);
        }
        SetHPGauge();
    }

    void SetHPGauge() {
        // The HP ratio is clamped to 0 to 1 and set as the X scale of the HUD gauge, so 200 of 300
        // gives 0.667.
        float rt = ((float)_HP / _HPMax) * 1.0f;
        if (rt < 0.0f) {
            rt = 0.0f;
        } else if (rt > 1.0f) {
            rt = 1.0f;
        }
        HUD._Instance._HPGauge.localScale = new Vector3(rt, 1.0f, 1.0f);
    }

    /// <summary>
    /// Only an IDLE or MOVE boss can attack, which stops a squashed, attacking or dying boss from
    /// stunning the ninja.
    /// </summary>
    public void OnAttack(Ninja ninja) {
        switch (_State) {
        case STATE.IDLE:
        case STATE.MOVE:
            break;
        default:
            return;
        }
        SetState(STATE.ATTACK, ninja);
    }

    void OnRelease() {
        World._Instance._Rails.OnDefeatBoss();
    }

    void OnTriggerEnter(Collider clldr) {
        // Hits count only in IDLE and MOVE, so the boss takes no damage while squashed, attacking
        // or dying.
        switch (_State) {
        case STATE.IDLE:
        case STATE.MOVE:
            if (clldr.CompareTag("Ninja")) {
                // The ninja body collider sits two levels below the Ninja object. A ninja coming
                // down on the boss does no harm here, otherwise it is attacked.
                var tramsf = clldr.transform.parent.parent;
                var script = tramsf.GetComponent<Ninja>();
                if (script._JumpOnDown) {
                    // 닌자에게 데미지 입히고, 데미지 입지 않는 경우
                } else {
                    // 데미지 입는 경우
                    OnAttack(script);
                }
            } else if (clldr.CompareTag("NinjaAttack")) {
                var tramsf = clldr.transform.parent.parent.parent;   // SkinRoot 닌자
                var script = tramsf.GetComponent<Ninja>();
                // Damage is taken only when the ninja's attack collider hits while it is coming
                // down.
                if (script._JumpOnDown) {
                    OnDamaged(script);
                }
            }
            break;
        }
    }
}
