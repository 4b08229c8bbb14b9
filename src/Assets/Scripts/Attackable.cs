/*
 * Base for collision-reacting objects; the default callback does nothing.
 */
using UnityEngine;

public class Attackable : MonoBehaviour {
	public virtual void OnCollisionCallback(GameObject obj = null) {}
}
