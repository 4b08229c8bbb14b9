/*
 * Runs a scripted tutorial over the live game. Init saves the ninja's speed, jump width and turn
 * step and swaps in tutorial values. FixedUpdate watches the ninja's distance and tile position
 * and halts it at each of eleven steps. ReleaseTutorialEvent then performs that step's move and
 * advances _Step. After the last step, WaitFINISH restores the saved values and records the
 * tutorial as done. _OnEvent stops new steps from being raised while one is shown.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;
using System.Collections.Generic;

public class Tutorial : MonoBehaviour 
{

	public TutorialUI _UI;
	public static bool _Enable = false;

	// Data
	private int _Step;
	private Rails _Rails;
	private Ninja _Ninja;

	private bool _OnEvent;

	// Temporary Data
	private float _SavedSpeed;
	private float _SavedJumpWidth;
	private float _SavedRotStep;

	public void Init()
	{
		_Rails = World._Instance._Rails;
		_Ninja = World._Instance._Ninja;
		_Step = 0;

		_SavedSpeed = _Ninja._Speed;
		_SavedJumpWidth = _Ninja._JumpWidth;
		_SavedRotStep = _Ninja._RotStep;

		_Ninja._Speed = 0.0475f;
		_Ninja._JumpWidth = 1.5f;
		_Ninja._RotStep = 0.35f;

		_OnEvent = false;
	}

	private void SetTutorialEvent(bool left, bool right, string str)
	{
		// Zeroing speed holds the ninja in place until ReleaseTutorialEvent runs.
		_Ninja._Speed = 0f;
		_UI.ActiveTap(left,right,str);
		_OnEvent = true;
	}

	public void ReleaseTutorialEvent(bool is_left)
	{
		// Speed resumes at _StartSpeed, not at the value set in Init.
		_Ninja._Speed = _Ninja._StartSpeed;
		_UI.Clear();
		_OnEvent = false;
		// _Step still holds the step whose event is being released; it is only incremented after
		// the action.
		switch(_Step)
		{
			case 0: _Ninja.ChangeDirection(); break;
			case 1: _Ninja.ChangeDirection(); break;
			case 2: _Ninja.DoJump(); break;
			case 3: _Ninja.ChangeDirection(); _Ninja.DoJump(); break;
			case 4: _Ninja.DoJump(); break;
			case 5: _Ninja.DoJump(); break;
			// Steps 6 and 9 lock movement when they are raised, and releasing them unlocks it
			// before acting.
			case 6: _Ninja._DisableMove = false; _Ninja.DoJump(); break;
			case 7: break;
			case 8: _Ninja.DoJump(); break;
			case 9: _Ninja._DisableMove = false; _Ninja.ChangeDirection(); break;
			case 10: _Ninja.DoJump(); StartCoroutine(WaitFINISH()); break;
		}
		_Step ++;
	}

	IEnumerator WaitFINISH()
	{
		// Teardown runs at the end of the frame in which step 10 was released, after its jump is
		// issued.
		yield return new WaitForEndOfFrame();
		enabled = false;
		_Enable = false;
		SocialSvc._GameData.data.tutorial_enable = false;
		SocialSvc.SaveGameData();
		HUD._Instance.SetPauseEnable(true);

		_Ninja._Speed = _SavedSpeed;
		_Ninja._JumpWidth = _SavedJumpWidth;
		_Ninja._RotStep = _SavedRotStep;
		SocialSvc.ReportAchievement(0);
	}
	
	void FixedUpdate() 
	{
		if(World._Instance._State != World.STATE.PLAY)
		{
			return;
		}

		if(!_UI.gameObject.activeSelf) _UI.gameObject.SetActive(true);

		// 위치 구하는 부분
		Wall crnt = _Rails.GetCurrentTile();
		int EVT_OFST = 17;
		// Distances are offset by 17. For example, step 0 fires when Ninja._Distance is 21 and the
		// ninja's x has reached the current tile's x (right >= 0).
		int distance = Ninja._Distance - EVT_OFST;
		Vector3 NinjaPos = _Ninja.transform.position;
		float right = crnt.GetRightDist(NinjaPos);
		float forward = crnt.GetForwardDist(NinjaPos);

		// While an event is shown, no step condition is checked.
		if(_OnEvent){return;}
		switch(_Step)
		{
			// Each step fires only while the adjusted distance equals its value and the ninja is
			// at least the given amount along the tile's right or forward axis.
			case 0: if(distance == 4 && right >= 0) SetTutorialEvent(true,false,LangPack.Get(LangPack.TYPE.TUT0)); break;
			case 1: if(distance == 6 && forward >=0) SetTutorialEvent(true,false, LangPack.Get(LangPack.TYPE.TUT1)); break;
			case 2: if(distance == 9 && right >=0) SetTutorialEvent(false,true, LangPack.Get(LangPack.TYPE.TUT2)); break;
			case 3: if(distance == 12 && right >=0) SetTutorialEvent(true,true, LangPack.Get(LangPack.TYPE.TUT3)); break;
			case 4: if(distance == 15 && forward >=0.35f) SetTutorialEvent(false,true, LangPack.Get(LangPack.TYPE.TUT4)); break;
			case 5: if(distance == 19 && forward >=0.25f) SetTutorialEvent(false,true, LangPack.Get(LangPack.TYPE.TUT5)); break;
			case 6: if(distance == 20 && forward >=0.25f) {_Ninja._DisableMove = true; SetTutorialEvent(false,true, LangPack.Get(LangPack.TYPE.TUT6));} break;
			case 7: if(distance == 22 && forward >=0.25f) SetTutorialEvent(false,true, LangPack.Get(LangPack.TYPE.TUT7)); break;
			case 8: if(distance == 24 && forward >=0.125f) SetTutorialEvent(false,true, LangPack.Get(LangPack.TYPE.TUT8)); break;
			case 9: if(distance == 25 && forward >=0.05f) {_Ninja._DisableMove = true; SetTutorialEvent(true,false, LangPack.Get(LangPack.TYPE.TUT9));} break;
			case 10: if(distance == 28 && right >=0.25f) SetTutorialEvent(false,true, LangPack.Get(LangPack.TYPE.TUT10)); break;
		}
	}
}
