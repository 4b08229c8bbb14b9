/*
 * Drives the Oni Ninja boss, which throws a large shuriken and must get it back before acting
 * again. The SHOOT event spawns a DaiShuriken that carries OnShurikenReceive as a callback, and
 * hides the held model until that callback runs. OnLostShuriken marks the shuriken as gone, after
 * which the boss only switches sides. The visibility of the held model is the state that gates its
 * IDLE decisions.
 */
using UnityEngine;

public class OniNinja : Samurai {
    public GameObject _ModelDaiShuriken;
    bool _ShurikenLost;
    bool _ShootEnable = true;

    protected override void Awake() {
        base.Awake();
        _ModelDaiShuriken.SetActive(true);
        _ShootEnable = true;
        _ShurikenLost = false;

        _ModelScript._OnAniEventCallback = OnAniEvent;
    }

    void OnAniEvent(AshigaruModel.ANIEVENT evnt) {
        switch (evnt) {
        case AshigaruModel.ANIEVENT.END_OF_ANI:
            OnEndOfAni();
            break;
        case AshigaruModel.ANIEVENT.SHOOT:
            OnShootShuriken();
            break;
        }
    }

    void OnShootShuriken() {
        var dai_shuriken = GameObject.Instantiate(Preference._Instance._DaiShuriken, transform.position + Vector3.up * 0.5f,
                    Quaternion.identity);
        var script = dai_shuriken.GetComponent<DaiShuriken>();

        // The throw goes along -_V_DIR when _TgDist is positive, toward the ninja behind the boss.
        // The result is added to the boss's own velocity.
        float dir_speed = 0.175f;
        script.OnCreate(_Velocity + ((_TgDist > 0) ? (-_V_DIR * dir_speed) : (_V_DIR * dir_speed)), 
            transform, OnShurikenReceive);
        _ModelDaiShuriken.SetActive(false);
    }

    void OnEndOfAni() {
        switch (_State) {
        case STATE.ATTACK_SHOT:
            SetState(STATE.IDLE);
            break;
        }
    }

    void OnShurikenReceive() {
        _ModelDaiShuriken.SetActive(true);
    }

    public void OnLostShuriken() {
        _ShurikenLost = true;
    }

    /// <summary>
    /// IDLE, ATTACK_SHOT and ATTACK are handled here; other states go to the base version. IDLE
    /// crossfades to Walk only when leaving the throw, and ATTACK kicks and stuns the Ninja passed
    /// as param.
    /// </summary>
    protected override void SetState(STATE new_state, object param = null, bool force = false) {
        if (force == false && new_state == _State) {
            return;
        }
        switch (new_state) {
        default:
            base.SetState(new_state, param, force);
                return;
        case STATE.IDLE:
            if (_State == STATE.ATTACK_SHOT) {
                _Anim.CrossFade("Walk", 0.05f);
            }
            break;
        case STATE.ATTACK_SHOT:
            _Anim.CrossFade("ShootDaiShuriken", 0.1f);
            break;
        case STATE.ATTACK:
            _Anim.CrossFade("Kick", 0.1f);
            Ninja ninja = (Ninja)param;
            ninja.SetState(Ninja.STATE.STUN, new Ninja.STUN_DATA(_TgDeg, transform));
            break;
        }
        _State = new_state;
        _StateStTime = Time.time;
    }

    protected override void FixedUpdate() {
        switch (_State) {
        case STATE.IDLE:
            OnMoveThread();
            // 방향 회전
            if (_TgDist > 0) {
                _TgDeg = DEG_UNIT;  // 0도
            } else {
                _TgDeg = (DEG_UNIT + FR_DEGREE) % 360;    // 180도
            }
            // While the shuriken is out and not lost, neither branch runs, so the boss waits in
            // IDLE. Its idle time keeps growing, so it acts on the first step after the shuriken
            // returns.
            if (Time.time - _StateStTime > 1.0f) {
                // 왔다갔다 패턴!!
                // 공격 패턴 1. 샷
                if (_ModelDaiShuriken.activeSelf || _ShurikenLost) {
                    // Once the shuriken is lost this always takes the move branch, so the boss
                    // only goes back and forth.
                    if (_ShootEnable && _ShurikenLost == false) {
                        SetState(STATE.ATTACK_SHOT);
                        _ShootEnable = false;
                    // 공격 패턴 0. 기본 공격
                    } else {
                        SetState(STATE.MOVE, -_TgDist);
                        _ShootEnable = true;
                    }
                }
            }
            break;
        default:
            base.FixedUpdate();
            break;
        }
    }
}
