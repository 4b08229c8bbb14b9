/*
 * A shuriken variant whose speed eases toward a multiple of the base velocity and which sets the
 * struck object's body on fire.
 */
using UnityEngine;

public class Charm : Shuriken
{
	private Vector3 _CharmVel = Vector3.zero;
	public float _VelRatio = 2f;
	public float _IncRatio = 0.02f;
	
	protected override void FixedUpdate()
	{
		// Each step closes 2% of the gap to twice _Vel with the defaults, so the charm accelerates
		// smoothly instead of jumping.
		_CharmVel += (_Vel * _VelRatio - _CharmVel) * _IncRatio;
	
		Vector3 pos = transform.position + _CharmVel;
		transform.position = pos;
		transform.Rotate(0, _RotDeg, 0);
		
		if ((pos - _StPos).magnitude > _LimitDist) {
			DestroyImmediate(gameObject);
		}
	}
	
	public override void OnCollisionCallback (GameObject obj = null)
	{
		Transform tr = obj.transform.Find("Model").Find("Body");
		
		GameObject goFire = GameObject.Instantiate(Preference._Instance._EfctBurnFire, 
		                                             tr.position, Quaternion.identity);	
		goFire.transform.SetParent(tr, true);
		
		base.OnCollisionCallback (obj);
	}	
}
