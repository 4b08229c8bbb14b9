/*
 * Boots the game from a single scene object. Awake keeps one instance and caps the resolution;
 * Start initialises language, saved data, social and ad services, then WaitLogin logs in, mirrors
 * achievement states and may offer cloud data before StartWorld reveals the world after a delay.
 * Every branch of that chain ends in StartWorld. Static fields hold run options and graphics
 * toggles that other classes read (Samurai reads _EnableShadow), and CreateCoin spawns coins from
 * the instance's prefab, so _Instance must be set first.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using UnityEngine.UI;

public class Preference : MonoBehaviour {
    public string _Version = "rel.1811191519";
    public bool _ReleaseVersion = true;
    public static int StartStage = 0;
    public static int StartDistance = 0;
    public static bool BossRun = false;

    /// <summary>
    /// True when no local save could be loaded in Start, which is also what triggers the cloud-data
    /// check after login.
    /// </summary>
    public static bool IsFirstExecution {
        get { return _Instance._ReqCloudLoad; }
    }
    public static Preference _Instance;
    public GameObject _WorldThings;
    public bool _InstanceStart;
    public PopupTop _PopupTop;
    public GameObject _Spinner;
    public Text _TxtLoading;
    public GameObject _Ninja, _NinDog;
    public NinjaSkin[] _Skins;
    public GameObject
        _DaiShuriken,
        _Charm,
        _Coin,
        _EfctBurnFire,
        _EfctLanding;

    public float _Daishuriken_Speed = 0.175f;
    public float _Daishuriken_ReverseForce = 0.003f;

    // GRAPHICS
    [HideInInspector]
    public static bool _EnableShadow = true;
    public static bool _Enable30FPS = false;
        public static bool _EnableParticle = true;
    // SOUND
    public AudioClip _UI_ButtonWrong,
        _BalloonPop,
        _LogShadow,
        _BossAppear;


    bool _ReqCloudLoad = false;

    /////////////////////////////////////////////////////////
    void Awake() {
        // A second copy destroys its own GameObject at once and returns, so the first instance
        // keeps all setup and _Instance never changes.
        if (_Instance != null) {
            DestroyImmediate(this.gameObject);
            return;
        }
        _Instance = this;
        _TxtLoading.gameObject.SetActive(true);

        // 게임 화면 해상도 제한
        var rslt = Screen.currentResolution;
        Debug.Log(" * Resolution=" + rslt.ToString());
        // Keeps the device's aspect ratio while capping the width at 1280: a 1920x1080 display
        // gives 0.5625 and is set to 1280x720, and a 1080x1920 display keeps width 1080 and is set
        // to 1080x1920.
        float scaleH = (float)rslt.height / rslt.width;

        int resX = 1280;
        if (rslt.width < resX) {
            resX = rslt.width;
        }
        int resY = (int)(resX * scaleH);
        Debug.Log(" * Set to " + resX + "x" + resY);
        // 2D용은 Native. 3D는 Fullscreen
        Screen.SetResolution(resX, resY, true);
    }

    void Start() {
        Application.targetFrameRate = 60;

        LangPack.Init();
        
        // LoadGameData must run before the login chain, because its failure is what makes
        // WaitLogin ask the cloud for data.
        _ReqCloudLoad = !SocialSvc.LoadGameData();
        SocialSvc.Init();
        SocialSvc.InitAd();

        // VRT EDITOR ----------------------
        if (_Ninja.activeSelf == false) {
            _Ninja.SetActive(true);
        }
        if (_NinDog.activeSelf == false) {
            _NinDog.SetActive(true);
        }
        StartCoroutine(WaitLogin());
    }
    /// <summary>
    /// Waits half a second, then logs in. On failure the world starts directly; on success
    /// achievements are loaded first, and only when the local load failed is cloud data fetched,
    /// showing the choice popup if any data came back.
    /// </summary>
    IEnumerator WaitLogin() {
        yield return new WaitForSeconds(0.5f);
        SocialSvc.Login((bool success) => {
            if (success) {
                Social.LoadAchievements((achvs) => {
                    if (achvs == null) {
                        Debug.Log(" * Achvs is NULL");
                    } else if (achvs.Length == 0) {
                        Debug.Log(" * 업적 = 0");
                    } else {
                        Debug.Log(" * 업적 = " + achvs.Length);
                        TestAchievments(achvs);
                    }
                    if (_ReqCloudLoad && success) {
                        SocialSvc.CloudTest((data) => {
                            if (data == null) {
                                StartWorld();       // 월드 로딩 시작 
                            } else {
                                OnPopCloudLoad(data);
                            }
                            return;
                        });
                    } else {
                        StartWorld();       // 월드 로딩 시작 
                    }
                });
            } else {
                StartWorld();       // 월드 로딩 시작 
            }
        });
    }
    /// <summary>
    /// Completed achievements are stored as 2 and others as 0 in slots 0 to 5 of
    /// SocialSvc._AchvState; ids outside the six listed cases are skipped, and _GetAchvState
    /// records that states were fetched.
    /// </summary>
    void TestAchievments(IAchievement[] achvs) {
        SocialSvc._GetAchvState = true;
        foreach (IAchievement achv in achvs) {
            string id = achv.id;
            byte state = achv.completed ? (byte)2 : (byte)0;
            Debug.Log(" id[" + id + "] cmplt=" + achv.completed + "(" + state+")" + "prcnt=" + achv.percentCompleted);
            switch(id) {
            case "ACHIEVEMENT_ID_1":
                SocialSvc._AchvState[0] = state;
                break;
            case "ACHIEVEMENT_ID_2":
                SocialSvc._AchvState[1] = state;
                break;
            case "ACHIEVEMENT_ID_3":
                SocialSvc._AchvState[2] = state;
                break;
            case "ACHIEVEMENT_ID_4":
                SocialSvc._AchvState[3] = state;
                break;
            case "ACHIEVEMENT_ID_5":
                SocialSvc._AchvState[4] = state;
                break;
            case "ACHIEVEMENT_ID_6":
                SocialSvc._AchvState[5] = state;
                break;
            }
        }
    }

    /// <summary>
    /// Selection 1 keeps the current data; any other selection replaces the game data with the
    /// cloud bytes and saves them before the world starts.
    /// </summary>
    void OnPopCloudLoad(byte[] data) {
        _PopupTop.On(LangPack.Get(LangPack.TYPE.CLOUDDATA_EXIST), 
            LangPack.Get(LangPack.TYPE.BTN_OK),
            LangPack.Get(LangPack.TYPE.BTN_CANCEL), false, sel => {
            if (sel == 1) {
                StartWorld();       // 월드 로딩 시작 
            } else {
                SocialSvc._GameData.SetData(data);
                SocialSvc.SaveGameData();
                StartWorld();       // 월드 로딩 시작 
            }
        });
    }

    void StartWorld() {
        StartCoroutine(WaitStartWorld());
    }
    /// <summary>
    /// After two seconds the loading text is hidden and the world root is activated.
    /// </summary>
    IEnumerator WaitStartWorld() {
        yield return new WaitForSeconds(2.0f);
        _TxtLoading.gameObject.SetActive(false);
        _WorldThings.SetActive(true);
    }

    /// <summary>
    /// Static, so it works only after Awake has set _Instance; the value is passed to the new coin
    /// through SetDynamic.
    /// </summary>
    public static void CreateCoin(int value) {
        var obj = GameObject.Instantiate(_Instance._Coin);
        obj.GetComponent<Coin>().SetDynamic(value);
    }

    void Update() {
    }

    //////////////////////////////////////////////////////////
}
