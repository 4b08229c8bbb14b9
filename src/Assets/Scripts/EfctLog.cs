/*
 * Effect that shows the given shuriken mesh at 2.5 times its scale, or hides it when given null.
 */
using UnityEngine;

public class EfctLog : DelayDestroy
{
	public MeshFilter _ShurikenMeshFilter;
	
	public void SetMeshFilter(MeshFilter mf) 
	{
		if (mf == null) {
			_ShurikenMeshFilter.gameObject.SetActive(false);
			Debug.Log(" - Deactivates Shuriken!!");
		} else {					
			_ShurikenMeshFilter.mesh = mf.sharedMesh;
			_ShurikenMeshFilter.transform.localScale = mf.transform.localScale * 2.5f;
		}
	}
}
