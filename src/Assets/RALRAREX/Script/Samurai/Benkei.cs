/*
 * Drives the Benkei boss, which adds an earthquake attack to the Samurai behaviour. After a second
 * in IDLE it alternates between the quake and switching sides, and it quakes only while its target
 * distance is positive. The quake's animation event shakes the camera, empties the wall tile under
 * the boss and spawns a landing effect. The end-of-animation event returns it to IDLE.
 */
using UnityEngine;

public class Benkei : Samurai {
    bool _EarthEnable = true;

    protected override void Awake() {
        base.Awake();
        _EarthEnable = true;

        // The model's animation events are routed here instead of to the base class, so quake hits
        // and animation ends are handled by Benkei.
        _ModelScript._OnAniEventCallback = OnAniEvent;
    }

    void OnAniEvent(AshigaruModel.ANIEVENT evnt) {
        switch (evnt) {
        case AshigaruModel.ANIEVENT.EARTHQUAKE:
            World._Instance.SetCamVibForce(0.2f, 1.0f);
            // The wall tile under the boss is found from its position; if there is none, the quake
            // stops after the camera shake.
            int ih = World._Instance._Rails.GetWallTileIdxByPos(transform.position);
            Wall wall = World._Instance._Rails.GetWallTile(ih);
            if (wall == null) {
                Debug.Log(" - Wall is Null");
                break;
            }
            wall.SetEmpty();
            var pos = wall.transform.position;
            // The effect spawns half a unit above the emptied tile.
            pos.y += 0.5f;
            GameObject.Instantiate(Preference._Instance._EfctLanding, pos, Quaternion.identity);
            Debug.Log(pos.ToString());
            break;
        case AshigaruModel.ANIEVENT.END_OF_ANI:
            switch (_State) {
            case STATE.ATTACK_EARTHQUAKE:
                SetState(STATE.IDLE);
                break;
            }
            break;
        }
    }

    /// <summary>
    /// IDLE, MOVE, ATTACK and ATTACK_EARTHQUAKE use Benkei's own animations and record the state
    /// and start time here; every other state goes to the base version. IDLE crossfades to Walk
    /// here, which the base IDLE does not do, and MOVE still expects a float target distance.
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
            _Anim.CrossFade("Walk", 0.05f);
            break;
        case STATE.MOVE:
            _TgDist = (float)param;
            _Anim.CrossFade("WalkIronClub", 0.2f);
            break;
        case STATE.ATTACK:
            _Anim.CrossFade("SpearSwing", 0.1f);
            Ninja ninja = (Ninja)param;
            ninja.SetState(Ninja.STATE.STUN, new Ninja.STUN_DATA(_TgDeg, transform));
            break;
        case STATE.ATTACK_EARTHQUAKE:
            _Anim.CrossFade("AttackEarthquake", 0.1f);
            break;
        }
        _State = new_state;
        _StateStTime = Time.time;
    }

    /// <summary>
    /// Trace with _TgDist 2.5: a second of IDLE starts the quake and clears _EarthEnable; after the
    /// quake and another second of IDLE it moves to -2.5 and re-enables it. At -2.5 the positive
    /// test fails, so it moves back to 2.5 and quakes again.
    /// </summary>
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
            if (Time.time - _StateStTime > 1.0f) {
                // 공격 패턴 1. 지진
                if (_EarthEnable && _TgDist > 0) {
                    SetState(STATE.ATTACK_EARTHQUAKE);
                    _EarthEnable = false;
                // 공격 패턴 0. 기본 공격
                } else {
                    SetState(STATE.MOVE, -_TgDist);
                    _EarthEnable = true;
                }
            }
            break;
        case STATE.ATTACK_EARTHQUAKE:
            // During the quake the boss keeps pace with the ninja but makes no state decisions;
            // the end-of-animation event ends the state.
            OnMoveThread();
            break;
        default:
            base.FixedUpdate();
            break;
        }
    }
}
