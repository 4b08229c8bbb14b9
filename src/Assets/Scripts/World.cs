/*
 * Runs the game's state as a singleton. Start enters play. SetState(PLAY) resets the Ninja, the
 * rails, the tutorial and the HUD and starts the running music. GAMEOVER stores the run in the
 * saved data and shows the retry button. Each LateUpdate moves the camera after the Ninja, keeping
 * the offset measured at Start, and adds a shake that fades out.
 */
using UnityEngine;

public class World : MonoBehaviour
{
	public enum STATE
	{
		NONE = 0,
		PLAY = 1,
		GAMEOVER = 2,
	}

	public static World _Instance;

	public Ninja _Ninja;
	public Rails _Rails;
	public Transform _Camera;
	public Tutorial _Tutorial;
	public AudioClip _BGM_Run;
	public AudioClip _BGM_Boss;

	[HideInInspector] public STATE _State = STATE.NONE;
	[HideInInspector] public bool _Pause = false;

	Vector3 _CamOffset;
	float _VibX, _VibY, _VibStTime;

	void Awake()
	{
		_Instance = this;
	}

	void Start()
	{
		// The offset is taken only once, from the positions at Start.
		_CamOffset = _Camera.position - _Ninja.transform.position;
		SetState(STATE.PLAY);
	}

	public static bool OnPlayable()
	{
		return _Instance != null && _Instance._State == STATE.PLAY && !_Instance._Pause;
	}

	public static bool GetPause()
	{
		return _Instance != null && _Instance._Pause;
	}

	public void SetState(STATE new_state)
	{
		switch(new_state) {
		case STATE.PLAY:
			// 재시작: 지난 판의 타일을 지운다
			if(_State == STATE.GAMEOVER) {
				_Rails.Release();
				_Rails.Init();
			}
			_State = new_state;
			_Ninja.Reset();
			_Rails.SetStartStage(Preference.StartStage, Preference.StartDistance);

			Tutorial._Enable = SocialSvc._GameData.data.tutorial_enable;
			_Tutorial.enabled = Tutorial._Enable;
			if(Tutorial._Enable)
				_Tutorial.Init();
			// The pause button is offered only when no tutorial runs.
			HUD._Instance.SetPauseEnable(!Tutorial._Enable);
			HUD._Instance._BtnRetry.SetActive(false);
			HUD._Instance.SetDistance(Ninja._Distance);
			HUD._Instance.SetMoney(SocialSvc._GameData.data.money);
			Setup.BGMPlay(_BGM_Run, true);
			break;

		case STATE.GAMEOVER:
			_State = new_state;
			_Rails.OnGameOver();
			_Ninja.TestBestDistance();
			++SocialSvc._GameData.data.play_num;
			SocialSvc._GameData.data.total_distance += (uint)Ninja._Distance;
			SocialSvc.SaveGameData();
			HUD._Instance._BtnRetry.SetActive(true);
			break;
		}
		Debug.Log(" * World.SetState=" + new_state.ToString());
	}

	public void SetPause(bool pause)
	{
		_Pause = pause;
		// Setting timeScale to 0 stops scaled time for everything, not only this script.
		Time.timeScale = pause ? 0f : 1f;
	}

	// 카메라 흔들기: 좌우, 상하 세기. 1초 안에 사라진다
	public void SetCamVibForce(float x, float y)
	{
		_VibX = x;
		_VibY = y;
		_VibStTime = Time.time;
	}

	public static void SetDebugTxt(string txt)
	{
		if(HUD._Instance != null)
			HUD._Instance._TxtDebug.text = txt;
	}

	void LateUpdate()
	{
		Vector3 tg = _Ninja.transform.position + _CamOffset;
		Vector3 p = _Camera.position;
		if(!_Ninja.CameraFollowDisable()) {
			p.x = tg.x;
			p.z = tg.z;
			// With y-follow off, the camera's height is the offset's y alone, not the Ninja's
			// height plus the offset.
			p.y = _Ninja.CameraFollowYEnable() ? tg.y : _CamOffset.y;
		}

		float t = Time.time - _VibStTime;
		if(t < 1f) {
			// The shake fades linearly over one second. At t = 0.5, k = 0.05, so a y force of 0.3,
			// as Ashigaru uses, moves the camera by up to 0.015.
			float k = (1f - t) * 0.1f;
			p += _Camera.right * (Mathf.Sin(t * 60f) * _VibX * k);
			p.y += Mathf.Cos(t * 50f) * _VibY * k;
		}
		_Camera.position = p;
	}
}
