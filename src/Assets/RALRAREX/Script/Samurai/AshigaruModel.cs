/*
 * Passes animation clip events on to the one callback a boss sets. If no callback is set, the
 * event is dropped.
 */
using UnityEngine;

public class AshigaruModel : MonoBehaviour {
    public enum ANIEVENT {
        END_OF_ANI,
        SHOOT,
        CHARM_FIRE,
        EARTHQUAKE
    }
    public System.Action<ANIEVENT> _OnAniEventCallback;

    // 애니메이션 클립 이벤트
    public void OnAniEvent(ANIEVENT evnt) {
        if (_OnAniEventCallback != null) {
            _OnAniEventCallback(evnt);
        }
    }
}
