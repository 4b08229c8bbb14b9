/*
 * The in-game overlay, a singleton that World and GameData call to show distance, money and the
 * boss name. Its pause and retry buttons drive World. Awake hides the boss panel and the retry
 * button, so they appear only when asked for.
 */
using UnityEngine;
using UnityEngine.UI;

public class HUD : MonoBehaviour
{
	public static HUD _Instance;

	public Text _TxtDistance;
	public Text _TxtMoney;
	public Text _TxtDebug;
	public GameObject _BossPanel;
	public Text _TxtBossName;
	public Transform _HPGauge;
	public GameObject _BtnPause;
	public GameObject _BtnRetry;

	void Awake()
	{
		_Instance = this;
		_BossPanel.SetActive(false);
		_BtnRetry.SetActive(false);
	}

	public void SetDistance(int dist)
	{
		_TxtDistance.text = dist.ToString();
	}

	// 금화가 증가하는 표시
	public void SetMoney(uint money)
	{
		_TxtMoney.text = money.ToString();
	}

	public void SetBossState(string name)
	{
		// A null name hides the boss panel. Any other name is shown on it.
		if(name == null) {
			_BossPanel.SetActive(false);
			return;
		}
		_TxtBossName.text = name;
		_BossPanel.SetActive(true);
	}

	public void SetPauseEnable(bool enable)
	{
		_BtnPause.SetActive(enable);
	}

	public void OnBtnPause()
	{
		World._Instance.SetPause(!World._Instance._Pause);
	}

	public void OnBtnRetry()
	{
		World._Instance.SetState(World.STATE.PLAY);
	}
}
