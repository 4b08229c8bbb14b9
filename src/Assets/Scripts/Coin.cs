/*
 * Handles coins that either spin in place or, when made dynamic, pop up from the ninja and fall
 * back under gravity while tracking its horizontal position. If the ninja has the NINDOG skill, a
 * coin within reach is handed to the ninja's dog instead of waiting for its collider. OnGet plays
 * effects, adds value times amount to the money and destroys the coin a frame later.
 */
using UnityEngine;
using System.Collections;

public class Coin : MonoBehaviour
{
	public GameObject _EfctGet;
	public AudioClip 	_SE;
	[HideInInspector] public bool 	_IsDynamic;
	public float 		_VelY = 1f;
	public float 		_Gravity = 0.01f;
	
	[HideInInspector] public uint _Value = 1; // コインの価値
	
	private Transform _Ninja;
	private bool 	_NindogEnable;
	private bool 	_NindogBite;
	private float 	_PosY;
	private SphereCollider _Clldr;
	
	void Start() {
		_Ninja = World._Instance._Ninja.transform;
		
		_NindogEnable = World._Instance._Ninja.HaveSkill(Ninja.SKILL.NINDOG);
		
		transform.Rotate(0, 0, Random.Range(0f, 360f));
		// Static coins get a negative speed only so that the dog check in Update, which needs a
		// nonpositive speed, can take them.
		if (!_IsDynamic) { _VelY = -1f; }
	}

	public void SetDynamic(int value = 5) {
		_Ninja = World._Instance._Ninja.transform;
		transform.position = _Ninja.transform.position;
		_PosY = transform.position.y;
		
		_Clldr = this.GetComponent<SphereCollider>();
		// The collider stays off while the coin rises and turns on once it falls, unless the dog
		// collects coins.
		_Clldr.enabled = false;
		
		_Value = (uint)value;
		_IsDynamic = true;
	}
	
//-----------------------------------------------------------------------------
	void FixedUpdate() 
	{
		if (!_IsDynamic) { return; }
	
		Vector3 pos = _Ninja.transform.position;
		
		_PosY += _VelY;
		if (_PosY < 0.1f) { _PosY = 0.1f; }
		pos.y = _PosY;
		
		_VelY -= _Gravity;
		
		transform.position = pos;
		
		if (_NindogEnable) { return; }
		if (_VelY < 0 && !this._Clldr.enabled) { this._Clldr.enabled = true; }
	}
	
	void Update()
	{
		if (_NindogEnable && _VelY <= 0f && !_NindogBite) { // ニン犬が咥える
			float sqr_dis = (_Ninja.position - transform.position).sqrMagnitude;
			// The distance is squared, so the reach is about 2.6 units.
			if (sqr_dis < 7f) { // ニン犬の咬合距離
				this.GetComponent<SphereCollider>().enabled = false; 
				_Ninja.GetComponent<Ninja>().AddNindogCoin(this, _IsDynamic ? 0 : -1);
				_NindogBite = true;
			}
		}
	
		if (!_IsDynamic) {
			transform.Rotate(0, 0, 7.5f);
		} else {
			transform.Rotate(0, 0, 30f);
		}
	}
	
	public void OnGet(uint amount = 1) 
	{
		if (amount == 1) {
			Instantiate(_EfctGet, transform.position, Quaternion.Euler(-90f, 0f, 0f));
		}
		
		Setup.PlayAtPoint(_SE, transform.position);
	
		this.GetComponent<SphereCollider>().enabled = false;		
		StartCoroutine(WaitDestroy());
		
		// 金貨が増加するように、表示を変えます
		// 永続化は、コインを拾った時に行うようにします
		SocialSvc._GameData.AddMoney((int)(amount * _Value), true);
	}
	IEnumerator WaitDestroy() {
		yield return new WaitForEndOfFrame();
		DestroyImmediate(gameObject);
	}
}
