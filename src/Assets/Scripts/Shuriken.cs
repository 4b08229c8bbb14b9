/*
 * A thrown projectile that moves by a fixed velocity each physics step and spins. It destroys
 * itself once it is farther than the limit from its start, or one frame after a hit.
 */
using UnityEngine;
using System.Collections;

public class Shuriken : Attackable
{	
	public MeshFilter 	_MeshFilter;
	public AudioClip 	_SE_Appear;
	
	protected Vector3 	_Vel;
	protected Vector3 	_StPos;
	protected Vector3 	_InitVel;
	protected Vector3 	_InitPos;
	protected float 	_LimitDist = 5f;
	public float 		_RotDeg = -30f;
	
//-----------------------------------------------------------------------------
	void Start () 
	{
		// Range is measured from the position at Start, not from the _InitPos that OnCreate
		// records.
		_StPos = transform.position;
		if (_SE_Appear != null) {
			Setup.PlayAtPoint(_SE_Appear, _StPos);
		}
	}
	
	public void OnCreate(Vector3 vel, float limit_dist = 5f)
	{
		_Vel = vel;
		_InitVel = vel.normalized;
		_InitPos = transform.position;
		_LimitDist = limit_dist;
	}
	
	protected virtual void FixedUpdate()
	{
		Vector3 pos = transform.position + _Vel;
		transform.position = pos;
		
		transform.Rotate(0, _RotDeg, 0);
		
		// With the default limit of 5 and a speed of 0.5 per step, the shuriken lasts about ten
		// steps.
		if ((pos - _StPos).magnitude > _LimitDist) {
			DestroyImmediate(gameObject);
		}
	}
	
	public override void OnCollisionCallback(GameObject obj = null)
	{
		base.OnCollisionCallback(obj);
		
		StartCoroutine(WaitDestroy());
	}
	
	IEnumerator WaitDestroy() {
		yield return new WaitForEndOfFrame();
		Destroy(this.gameObject);
	}
}
