/*
 * Relays the ninja's water-drop animation events to its Ninja. The start event calls
 * SetModelMat(false) and plays the drop sound; the end event restores speed, forces RUN, disables
 * the skill and hides the smoke two seconds later.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class NinjaAnimationEvent : MonoBehaviour {
    public Ninja _Ninja;

    public void OnWaterDropEnd() {
        _Ninja.PopSpeed();
        _Ninja.SetState(Ninja.STATE.RUN, null, true);

        _Ninja.DisableSkill(Ninja.SKILL.WATER_DROP);
        StartCoroutine(WaitSmokeEnd());
    }

    IEnumerator WaitSmokeEnd() {
        yield return new WaitForSeconds(2.0f);
        _Ninja._EfctSmoke.SetActive(false);
    }

    public void OnWaterDropStart() {
        _Ninja.SetModelMat(false);
        Setup.PlayAtPoint(_Ninja._SE_WaterDrop, transform.position);
    }
}
