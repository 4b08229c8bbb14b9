/*
 * Moves a balloon that floats upward from the ninja, glides to a target and pops. SetEnable places
 * it one unit above the ninja with physics on. SetTargetPosition makes it kinematic, and
 * FixedUpdate then lerps it to the target over two seconds. OnBoom plays effects, notifies the
 * ninja and deactivates the balloon a frame later, while Update keeps a line stretched to a second
 * transform.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Balloon : MonoBehaviour
{
	public GameObject _Line;
	public Transform _LineEd;
	public Ninja _Ninja;
	public GameObject _EfctBoom;

	private bool _HasTg = false;
	private float _TgTime = 0f;
	/// <summary>
	/// Glide progress from 0 to 1, written each physics step while a target is set.
	/// </summary>
	[HideInInspector] public float _TgDeltaTime;
	private Vector3 _TgPos = Vector3.zero;
	private Vector3 _TgStPos = Vector3.zero;
	
	void Start() 
	{	
	}

//-----------------------------------------------------------------------------
	public void SetEnable(bool enable) 
	{
		if (enable) {
			gameObject.SetActive(true);
			
			GetComponent<Rigidbody>().isKinematic = false;
			GetComponent<Animator>().CrossFade("BalloonIdle", 0f);
			GetComponent<MeshRenderer>().enabled = true;
			_HasTg = false;
			Vector3 pos = _Ninja.transform.position;
			pos.y++;
			transform.position = pos;	
		} else {
			gameObject.SetActive(false);
		}
	}

	public void SetTargetPosition(Vector3 pos) 
	{
		if (!gameObject.activeSelf) {
			return;
		}
		
		GetComponent<Rigidbody>().isKinematic = true;
		
		_HasTg = true;
		_TgPos = pos;
		_TgStPos = transform.position;
		_TgTime = Time.time;
		_TgDeltaTime = 0;
		
		GetComponent<Animator>().CrossFade("BalloonEnlarge", 0f);
	}

	public void OnBoom() 
	{
		Instantiate(_EfctBoom, transform.position, Quaternion.identity);
		StartCoroutine(WaitDisable());
		
		_Ninja.OnBalloonBoom();
		
		GetComponent<MeshRenderer>().enabled = false;
		Setup.PlayAtPoint(Preference._Instance._BalloonPop, transform.position);
	}
	IEnumerator WaitDisable() {
		yield return new WaitForEndOfFrame(); // 遅延代わり
		SetEnable(false);
	}

//-----------------------------------------------------------------------------
	void Update() 
	{
		LineRenderer line = _Line.GetComponent<LineRenderer>();
		line.SetPosition(0, transform.position);
		line.SetPosition(1, _LineEd.position);
	}

	void FixedUpdate()
	{
		if (_HasTg) {
			// Halving the elapsed time makes the glide last two seconds; for example, 1 s elapsed
			// gives 0.5, halfway.
			float dt = (Time.time - _TgTime) * 0.5f;
			if (dt > 1f) {
				dt = 1f;
			}
			_TgDeltaTime = dt;
		
			transform.position = Vector3.Lerp(_TgStPos, _TgPos, dt);
		} else {
			// Without a target the balloon keeps rising under a constant upward force.
			GetComponent<Rigidbody>().AddForce(Vector3.up * 10f);
		}
	}
}
