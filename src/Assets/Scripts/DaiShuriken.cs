/*
 * A boomerang shuriken that slows along its launch direction, reverses, and then either returns to
 * its owner, firing a callback, or vanishes beyond its range.
 */
using UnityEngine;
using System;

public class DaiShuriken : Shuriken 
{
	public float _ReverseForce = 1.0f;
	public float _RotationStep = -20f;
	public float _OwnerSqrDist = 1f;
	
	private Transform _Owner = null;
	private Action _OnReceiveCallback = null;
	
	public void OnCreate(Vector3 vel, Transform owner, Action receive_callback)
	{
		_InitVel = vel.normalized;
		_InitPos = transform.position;
		_Vel = vel;
		_Owner = owner;
		_OnReceiveCallback = receive_callback;
	}

	public override void OnCollisionCallback(GameObject obj = null)
	{
		// If the owner has no OniNinja, the hit is ignored entirely.
		if (_Owner != null) {			
			OniNinja oni_ninja = _Owner.GetComponent<OniNinja>();
			if (oni_ninja == null) {
				return;
			}
			
			oni_ninja.OnLostShuriken();
		}
		
		base.OnCollisionCallback(obj);
	}
	
	void FixedUpdate()
	{
		Vector3 pos = transform.position + _Vel;
		// A fixed amount comes off along the launch direction each step. Once the dot product
		// below turns negative, the shuriken is heading back.
		_Vel += -_ReverseForce * _InitVel;

		transform.position = pos;
		transform.Rotate(0, _RotationStep, 0);
		
		if (Vector3.Dot(_Vel, _InitVel) >= 0) {
			return;
		}
		
		if (_Owner != null) {
			// 持ち主まで戻った場合
			if (Vector3.Dot(pos - _Owner.position, _InitVel) > _OwnerSqrDist) {
				return;
			}
			_OnReceiveCallback?.Invoke();
		} else {
			// 射程超の場合は消滅
			if ((pos - _InitPos).magnitude < _LimitDist) {
				return;
			}
		}
		
		DestroyImmediate(gameObject);
	}
}
