/*
 * Caches every particle system under the model at Awake, inactive ones included, and switches all
 * their emission on or off together.
 */
using UnityEngine;

public class WallModel : MonoBehaviour {

	private ParticleSystem[] _Particles;


	void Awake()
	{
		_Particles = GetComponentsInChildren<ParticleSystem>(true);
	}

	public void ParticleSystemEnable(bool enable)
	{
		for(int i=0, count=_Particles.Length; i<count; i++)
		{
			_Particles[i].enableEmission = enable;
		}
	}

}
