/*
 * Resets the object's world rotation to a fixed -90 degree yaw every frame.
 */
using UnityEngine;
using UnityEngine.UI;

public class HPBar : MonoBehaviour {
    void Update() {
        transform.eulerAngles = new Vector3(0.0f, -90.0f, 0.0f);
    }
}
