/*
 * A foot soldier walks back and forth between two points. OnCreate places it, faces it toward the
 * target and starts the walk. FixedUpdate then moves it a fixed distance each physics tick. When
 * the Ninja's body touches it, the Ninja is stunned. When the Ninja's feet touch it while the
 * Ninja is coming down from a jump, the soldier is squashed: it stops moving and is destroyed one
 * second later.
 */
using UnityEngine;

public class Ashigaru : MonoBehaviour {
    public enum TYPE {
        NORMAL,
        SPEAR
    }
    public TYPE _Type;
    public Animator _Anim;
    public AudioClip _SE_Die;
    Vector3 _StandPos, _TargetPos;
    float _Speed;
    /// <summary>
    /// When true, the soldier is heading for _TargetPos. The value flips at each end of the path.
    /// </summary>
    bool _ToTarget = true;
    bool _Squashed = false;

    public void OnCreate(Vector3 stand_pos, Vector3 target_pos, float speed) {
        _StandPos = stand_pos;
        _TargetPos = target_pos;
        _Speed = speed;
        transform.position = stand_pos;
        transform.LookAt(target_pos);
        _Anim.CrossFade("Walk", 0.1f);
    }

    public void SetSpeed(float speed) {
        _Speed = speed;
    }

    // stand_pos와 target_pos 사이를 왔다갔다
    void FixedUpdate() {
        // A squashed soldier stands still, and so does one whose speed is zero or less.
        if (_Squashed || _Speed <= 0.0f) {
            return;
        }
        Vector3 tg = _ToTarget ? _TargetPos : _StandPos;
        Vector3 diff = tg - transform.position;
        // When the goal is within one step, the soldier snaps onto it and turns around. For
        // example, with speed 0.05 and 0.03 left to go, it lands on the goal and heads back.
        if (diff.magnitude <= _Speed) {
            transform.position = tg;
            _ToTarget = !_ToTarget;
            transform.LookAt(_ToTarget ? _TargetPos : _StandPos);
        } else {
            transform.position += diff.normalized * _Speed;
        }
    }

    void OnTriggerEnter(Collider clldr) {
        if (_Squashed) {
            return;
        }
        if (clldr.CompareTag("Ninja")) {
            // Body sits two levels below the Ninja object, so parent.parent reaches it.
            var script = clldr.transform.parent.parent.GetComponent<Ninja>();
            if (script._JumpOnDown == false) {
                // 데미지 입는 경우
                _Anim.CrossFade(_Type == TYPE.SPEAR ? "SpearSwing" : "Attack", 0.1f);
                script.SetState(Ninja.STATE.STUN, new Ninja.STUN_DATA(transform.eulerAngles.y, transform));
            }
        } else if (clldr.CompareTag("NinjaAttack")) {
            var script = clldr.transform.parent.parent.parent.GetComponent<Ninja>();
            if (script._JumpOnDown) {
                // 밟혔다
                _Squashed = true;
                // Turning off the collider stops any further trigger hits while the death
                // animation plays.
                GetComponent<BoxCollider>().enabled = false;
                _Anim.CrossFade("Die_Squashed", 0.1f);
                World._Instance.SetCamVibForce(0.0f, 0.3f);
                Setup.PlayAtPoint(_SE_Die, transform.position);
                Destroy(gameObject, 1.0f);
            }
        }
    }
}
