/*
 * Passes a Ninja-tagged trigger hit to the linked samurai's OnAttack, using the Ninja found two
 * levels above the collider.
 */
using UnityEngine;

public class SamuraiAttackCollider : MonoBehaviour {
    public Samurai _Samurai;

    void OnTriggerEnter(Collider clldr) {
        if (clldr.CompareTag("Ninja")) {
            var tramsf = clldr.transform.parent.parent;
            _Samurai.OnAttack(tramsf.GetComponent<Ninja>());
        }
    }
}
