/*
 * Drives the ninja's dog through a queue of coins. Update leaves IDLE whenever the queue is
 * nonempty, and BITE moves and turns the dog toward the first coin. ONGET collects that coin and
 * holds the pose briefly, then IDLE reattaches the dog at its rest pose. Coins arrive through
 * AddCoin, and each frame a line joins the dog to the ninja's hand.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Nindog : MonoBehaviour 
{
	public Transform _NinHand;
	public LineRenderer _Line;
	public Animator _Ani;
	public AudioClip _SE;
	
	private enum STATE {
		IDLE,
		BITE,
		ONGET,
		END,
	}
	
	private Vector3 _IdlePosition;
	private Quaternion _IdleQuat;
	
	private Vector3 _BitePosition;
	private Quaternion _BiteQuat;
	
	private float _StateTime;
	private Quaternion _BiteStQt;
	private Quaternion _BiteEdQt;
	
	private List<Coin> _List = new List<Coin>();
		
	/// <summary>
	/// Captured in Awake so that IDLE can reattach the dog after BITE detaches it.
	/// </summary>
	public Transform _Parent;
	private STATE _State = STATE.IDLE;
	
	void Awake () 
	{
		_Parent = transform.parent;
		_IdlePosition = transform.localPosition;
		_IdleQuat = transform.localRotation;
	}
	
	void Start () 
	{
		Reset();
	}
	
	public void Reset() 
	{
		_List.Clear();
		SetState(STATE.IDLE);	
	}
	
	public void AddCoin(Coin coin, int index = -1) 
	{
		if (index < 0) {
			_List.Add(coin);
		} else {
			_List.Insert(index, coin);
		}
	}

//-----------------------------------------------------------------------------
	private void SetState(STATE new_state) 
	{
		switch (new_state) {
		case STATE.IDLE:
			_Ani.CrossFade("NinDog_IDLE", 1f);
			transform.SetParent(_Parent);
			transform.localPosition = _IdlePosition;
			transform.localRotation = _IdleQuat;
			break;
		case STATE.BITE:
			// With no coins, BITE is refused and the state and timer stay as they were.
			if (_List.Count <= 0) { return; }
			
			transform.SetParent(null);
			
			Vector3 coin_vec = (_List[0].transform.position 
			                  - transform.position).normalized;
			
			_BiteStQt = transform.rotation;
			_BiteEdQt = Quaternion.FromToRotation(transform.right, coin_vec);
			// The target rotation comes from aiming forward at the coin and flipping about right.
			// It is stored, and then the current rotation is restored so that Update can slerp
			// toward it.
			transform.rotation = Quaternion.FromToRotation(transform.forward, coin_vec) * transform.rotation;
			transform.Rotate(transform.right, 180f);
			
			_BiteEdQt = transform.rotation;
			transform.rotation = _BiteStQt;
			_Ani.CrossFade("NinDog_GetCoin", 0.1f);
			break;
		case STATE.ONGET:
			_List[0].OnGet(2);
			_List.RemoveAt(0);
			
			_Ani.CrossFade("NinDog_Bite", 0.1f);
			Setup.PlayAtPoint(_SE, transform.position);
			break;
		}
		
		_State = new_state;
		_StateTime = Time.time;
	}
	
	void Update() 
	{
		if (_List.Count > 0 && _State == STATE.IDLE) {
			SetState(STATE.BITE);
		}
	
		switch (_State) {
		case STATE.IDLE: break;
		case STATE.BITE:
			Coin coin = _List[0];
			
			float lerp = 0.3f;
			Vector3 pos = transform.position;
			Vector3 to_coin = coin.transform.position - pos;
			// Covers 30% of the remaining gap each frame, so the approach slows near the coin; for
			// example, 10 units away leaves 7.
			pos += to_coin * lerp;
			transform.position = pos;
			
			transform.rotation = 
				Quaternion.Slerp(transform.rotation, _BiteEdQt, lerp);
			
			_BitePosition = transform.position;
			_BiteQuat = transform.rotation;
			
			if (to_coin.sqrMagnitude < 0.1f) {
				SetState(STATE.ONGET);
			}
			break;
		case STATE.ONGET:
			
			float waittime = 0.4f;
			// With three or more coins still queued, the pause shortens to 0.1 s.
			if (_List.Count >= 3) { waittime = 0.1f; }
			
			transform.position = _BitePosition;
			transform.rotation = _BiteQuat;
			if (Time.time - _StateTime > waittime) {
				SetState(STATE.IDLE);
			}
			break;
		}
	
		_Line.SetPosition(0, transform.position);
		_Line.SetPosition(1, _NinHand.position);
	}
}
