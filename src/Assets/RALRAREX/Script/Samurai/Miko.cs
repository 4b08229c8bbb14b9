/*
 * Drives the Miko boss, which throws charms. After each second of IDLE it alternates between a
 * charm shot and moving to the other side of the ninja, so it shoots from both sides. Animation
 * events trigger the flame effect, spawn the charm and end the shot.
 */
using UnityEngine;

public class Miko : Samurai {
    public GameObject _Charm;
    public ParticleSystem _CharmFire;
    public float _CharmSpeed = 2.0f;
    bool _ShootEnable = true;

    protected override void Awake() {
        base.Awake();
        _ShootEnable = true;

        _ModelScript._OnAniEventCallback = OnAniEvent;
    }

    void OnAniEvent(AshigaruModel.ANIEVENT evnt) {
        switch (evnt) {
        case AshigaruModel.ANIEVENT.END_OF_ANI:
            // The end of any animation that reports it puts Miko back to walking in IDLE and hides
            // the flame effect.
            _Anim.CrossFade("Walk", 0.05f);
            SetState(STATE.IDLE);
            _CharmFire.gameObject.SetActive(false);
            break;
        case AshigaruModel.ANIEVENT.SHOOT:
            var charm = GameObject.Instantiate(_Charm, transform.position + Vector3.up * 0.25f,
            Quaternion.identity);
            var script = charm.GetComponent<Shuriken>();
            // A positive _TgDist keeps Miko ahead of the ninja along _V_DIR, so the charm goes
            // along -_V_DIR toward the ninja. With _V_DIR right and the default speed it gets
            // Miko's velocity plus (-2, 0, 0).
            script.OnCreate(_Velocity + ((_TgDist > 0) ? (-_V_DIR * _CharmSpeed) : (_V_DIR * _CharmSpeed)), 10.0f);
            break;
        case AshigaruModel.ANIEVENT.CHARM_FIRE:
            _CharmFire.gameObject.SetActive(true);
            // Rewinding before Play restarts the flame from its beginning even if it was still
            // running.
            _CharmFire.time = 0.0f;
            _CharmFire.Play();
            break;
        }
    }

    /// <summary>
    /// Only ATTACK_SHOT is handled here; every other state, including IDLE and MOVE, goes to the
    /// base version.
    /// </summary>
    protected override void SetState(STATE new_state, object param = null, bool force = false) {
        if (force == false && new_state == _State) {
            return;
        }
        switch (new_state) {
        default:
            base.SetState(new_state, param, force);
                return;
        case STATE.ATTACK_SHOT:
            _Anim.CrossFade("ShootCharm", 0.1f);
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
            // With _ShootEnable starting true, each idle period flips it: shoot, idle, move to
            // -_TgDist, idle, shoot again.
            if (Time.time - _StateStTime > 1.0f) {
                // 왔다갔다 패턴!!
                // 공격 패턴 1. 샷
                if (_ShootEnable) {
                    SetState(STATE.ATTACK_SHOT);
                    _ShootEnable = false;
                // 공격 패턴 0. 기본 공격
                } else {
                    SetState(STATE.MOVE, -_TgDist);
                    _ShootEnable = true;
                }
            }
            break;
        default:
            base.FixedUpdate();
            break;
        }
    }
}
