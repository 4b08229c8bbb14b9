/*
 * Destroys its object _Delay seconds after Start, which is one second by default.
 */
using UnityEngine;

public class DelayDestroy : MonoBehaviour
{
	public float _Delay = 1f;

	void Start()
	{
		Destroy(gameObject, _Delay);
	}
}
