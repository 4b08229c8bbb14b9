/*
 * Keeps this object under the ninja, pinned at height -0.5.
 */
using UnityEngine;

public class NinDogCollider : MonoBehaviour 
{
	public Transform _Ninja;
	
	void Start () 
	{
	}
	
	void Update () 
	{
		Vector3 pos = _Ninja.position;
		pos.y = -0.5f;
		transform.position = pos;
	}
}
