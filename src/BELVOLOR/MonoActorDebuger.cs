/*
 * Two MonoBehaviours share this file: an inspector debug panel that uses reflection to forward
 * button presses to a type in a separately loaded assembly, and the root object that boots, ticks
 * and tears down the managers. MonoActorDebuger resolves its target type on the first Invoke and
 * calls methods on whatever object SetInstance supplied. GameMainUnity sets its static Instance in
 * Start and initializes the managers there in a fixed order. It pumps them each frame from Update
 * and LateUpdate and releases them in Terminate. A reset reloads the logic in place when scene s_1
 * is active, or else tears everything down and reloads the login scene; resuming after a pause of
 * 45 seconds or more triggers such a reset.
 */
using System;
using UnityEngine;
using System.Reflection;
using BELVOLOR.Sandbox;
using MMLib;

namespace BELVOLOR
{
    /// <summary>
    /// Each [Button] forwards to the same-named public method on BELVOLOR.ActorDebuger in the
    /// hot-update assembly, passing the fields above as arguments.
    /// </summary>
    public class MonoActorDebuger : MonoBehaviour
    {
        #region Debuger
        /// <summary>
        /// HurtDamage sends only the int value, so PhysicalDamage arrives as 0 and AddHPConst as 4;
        /// reordering these members changes what the target receives.
        /// </summary>
        public enum EHurtType_Fake
        {
            PhysicalDamage,            //物理攻击伤害
            MagicDamage,               //魔法攻击伤害
            AddHPPhy,                  //增加生命上限物攻百分比
            AddHPMagic,                //增加生命上限法攻百分比
            AddHPConst,                //增加生命值上限固定值
        };
        /// <summary>
        /// Full type name looked up in the chosen assembly; Assembly.GetType returns null when no
        /// type has this name.
        /// </summary>
        const string CLASS = "BELVOLOR.ActorDebuger";
        public int FontSize = 10;
        public Color FontColor = Color.white;
        public int nDamage = 100;
        public int BuffID = 1000;
        public float SpeedRate = 1f;
        public float Speed = 0f;
        public float Acce = 0f;
        public float Duration;
        public int MoveType;
        public int PlayAnim = 0;
        public EHurtType_Fake HurtType = EHurtType_Fake.PhysicalDamage;

        /// <summary>
        /// Target object for the reflected calls; it stays null until SetInstance is called, and
        /// MethodInfo.Invoke with a null target only suits static methods.
        /// </summary>
        object m_ClassInstance;
        /// <summary>
        /// Resolved once on the first Invoke and then reused, so later calls keep the type from
        /// whichever assembly was found first.
        /// </summary>
        Type m_ClassInternal;
        [Button]
        public void PauseAI()
        {
            // A null argument array matches a target method with no parameters.
            Invoke("PauseAI", null);
        }
        [Button]
        public void ContinueAI()
        {
            Invoke("ContinueAI", null);
        }

        [Button]
        public void PopUpDamgeText()
        {
            // The colour is split into its r, g and b floats; the eight values must line up in
            // order and count with the target method's parameters.
            Invoke("PopUpDamgeText", new object[] { FontColor.r, FontColor.g, FontColor.b, FontSize, Speed, Acce, Duration, MoveType });
        }



        [Button]
        public void PlayAnimation()
        {
            Invoke("PlayAnimation", new object[] { PlayAnim, });
        }

        [Button]
        public void OnSpellStartPause()
        {
            Invoke("OnSpellStartPause", null);
        }

        [Button]
        public void HurtDamage()
        {
            // The local enum is cast to int, so no type defined in this assembly is passed into
            // the other one.
            Invoke("HurtDamage", new object[] { nDamage, (int)HurtType, });
        }

        [Button]
        public void AddBuff()
        {
            Invoke("AddBuff", new object[] { BuffID });
        }

        public void Update()
        {
        }

        [Button]
        public void SetSpeedRate()
        {
            Invoke("SetSpeedRate", new object[] { SpeedRate });
        }
        #endregion

        /// <summary>
        /// Must be called before any button whose target is an instance method.
        /// </summary>
        public void SetInstance(object instance)
        {
            m_ClassInstance = instance;
        }

        /// <summary>
        /// With params object[], the literal null that the parameterless buttons pass arrives as a
        /// null array rather than an array holding null, which MethodInfo.Invoke accepts for zero
        /// parameters.
        /// </summary>
        void Invoke(string method, params object[] p)
        {
            if (m_ClassInternal == null)
            {
                // Uses ReflectionManager's assembly and falls back to the sandbox driver's only
                // when that one is null.
                System.Reflection.Assembly ass = MMSingleton<ReflectionManager>.Instance.HuAssembly != null ?
                    MMSingleton<ReflectionManager>.Instance.HuAssembly : SandboxGameDriver.Instance.HuAssembly;
                m_ClassInternal = ass.GetType(CLASS);
            }
            // The lookup is by name alone; GetMethod throws AmbiguousMatchException if the type
            // has several public overloads with this name.
            MethodInfo pInfo = m_ClassInternal.GetMethod(method);
            pInfo.Invoke(m_ClassInstance, p);
        }
    }

    /// <summary>
    /// Instance is assigned in Start rather than Awake, so it is not yet set while other objects
    /// run their Awake.
    /// </summary>
    public class GameMainUnity : MonoBehaviour
    {
        public static GameMainUnity Instance;
        public Canvas UICanvasRoot;
        public GameObject UpdateUI;


        #region Message Interface
        void Awake()
        {
            // A leave time left by an earlier session is no absence of this one; Unity's resume
            // call at launch comes before Start and must not reset the game.
            PlayerPrefs.DeleteKey("LeaveTime");
        }


        // Use this for initialization

        void Start()
        {
            Instance = this;
            // Keeps this object, and with it the per-frame manager pumping, alive across scene
            // loads.
            DontDestroyOnLoad(gameObject);

            // The logger is set up before the other managers.
            MMSingleton<MMLogger>.Instance.Init();
            Debug.logger.logEnabled = true;
            MMSingleton<MMLogger>.Instance.EnableChannel(MMLogger.LOGCHANNEL.ERROR, true);
            MMSingleton<MMLogger>.Instance.EnableChannel(MMLogger.LOGCHANNEL.DEFAULT, true);
            MMSingleton<MMLogger>.Instance.EnableChannel(MMLogger.LOGCHANNEL.INFO, true);
            MMSingleton<MMLogger>.Instance.EnableChannel(MMLogger.LOGCHANNEL.WARNING, true);

            MMSingleton<ResourceManager>.Instance.Initialize();
            MMSingleton<ObjectManager>.Instance.Initialize();
            MMSingleton<CoroutineManager>.Instance.Initialize();
            MMSingleton<LocalizationHelper>.Instance.Initialize();
            // CreateBaseUpdateUI below instantiates through ObjectManager, so it must follow these
            // initializations.
            MMSingleton<UpdateManager>.Instance.Initialize();

            CreateBaseUpdateUI();

            Screen.sleepTimeout = SleepTimeout.NeverSleep;

            // Analytics start only on iOS and Android players.
            if (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.Android)
            {
                string tapAppId = "YOUR_TAPDB_APP_ID";
                string tGaKey = "YOUR_TALKINGDATA_APP_KEY";
                string channelId = "999";
                TapDB.onStart(tapAppId, channelId, MMSingleton<UpdateManager>.Instance.CurVersion, false);
                TalkingDataGA.OnStart(tGaKey, channelId);
            }
        }

        public void LoadHotUpdateProject()
        {
            MMSingleton<ReflectionManager>.Instance.Initialize();
        }

        void Update()
        {
            // The G key forces the same reset that a long pause triggers, passing true.
            if (Input.GetKeyDown(KeyCode.G))
            {
                ResetGame(new object[] { true });
            }
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                MMSingleton<ReflectionManager>.Instance.Exit();
            }
            MMSingleton<ResourceManager>.Instance.OnUpdate();
            MMSingleton<ObjectManager>.Instance.OnUpdate();
            MMSingleton<TimeCountDownManager>.Instance.OnUpdate();

            MMSingleton<NetworkManager>.Instance.Update();
            MMSingleton<UpdateManager>.Instance.OnUpdate();
            MMSingleton<ReflectionManager>.Instance.Update();
        }

        void LateUpdate()
        {
            MMSingleton<ReflectionManager>.Instance.LateUpdate();
        }

        public void OnApplicationQuit()
        {
            Terminate();
        }
        #endregion

        /// <summary>
        /// ResourceManager is released last, after the logger.
        /// </summary>
        public void Terminate()
        {
            MMSingleton<UpdateManager>.Instance.Terminate();
            MMSingleton<ReflectionManager>.Instance.Terminate();
            MMSingleton<ObjectManager>.Instance.Terminate();
            MMSingleton<CoroutineManager>.Instance.Terminate();
            MMSingleton<TimeCountDownManager>.Instance.Terminate();

            MMSingleton<NetworkManager>.Instance.Close();
            MMSingleton<MMLogger>.Instance.Uninit();
            MMSingleton<ResourceManager>.Instance.Terminate();
        }

        /// <summary>
        /// 创建UpdateUI
        /// </summary>
        void CreateBaseUpdateUI()
        {
            // The hierarchy path searched next must stay in step with the canvas prefab's
            // structure.
            UICanvasRoot = MMSingleton<ObjectManager>.Instance.InstantiateWithoutCache("Assets/Contents/Prefab/UIWindowPrefab/UICanvas.prefab", null).transform.GetComponent<Canvas>();
            UpdateUI = UICanvasRoot.transform.Find("Dynamic/NormalWindow/UpdatePopup").gameObject;
        }

        /// <summary>
        /// 重置
        /// </summary>
        public void ResetGame(object[] param)
        {
            // Scene s_1 takes the in-place logic reload; any other active scene takes the full
            // restart.
            if (UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "s_1")
            {
                DoLogicReload(param);
            }
            else
            {
                RestartGame();
            }
        }

        /// <summary>
        /// 重启游戏
        /// </summary>
        public void RestartGame()
        {
            // Managers are released before this object is destroyed and the login scene is
            // requested.
            Terminate();
            Destroy(Instance.gameObject);
            MMSingleton<ReflectionManager>.Instance.ReloadLoginScene();
        }

        /// <summary>
        /// 执行逻辑层重载
        /// </summary>
        /// <param name="param"></param>
        void DoLogicReload(object[] param)
        {
            // The logic reload stops the update, countdown, coroutine and network parts but keeps
            // ResourceManager, ObjectManager and the logger alive; only CoroutineManager is
            // started again.
            MMSingleton<UpdateManager>.Instance.Terminate();

            MMSingleton<TimeCountDownManager>.Instance.Terminate();

            MMSingleton<CoroutineManager>.Instance.Terminate();
            //ResourceManager 不用重置
            MMSingleton<ResourceManager>.Instance.ClearupAsyncRequest();

            MMSingleton<NetworkManager>.Instance.Close();

            // Coroutines are recreated before the logic layer is asked to reset.
            MMSingleton<CoroutineManager>.Instance.Initialize();

            MMSingleton<ReflectionManager>.Instance.LogicResetGame(param);
        }

        void OnApplicationPause(bool pauseStatus)
        {
            if (pauseStatus)
            {
                // Written with DateTime.ToString and read back with DateTime.Parse, so both calls
                // use the current culture.
                string strCurTime = DateTime.Now.ToString();
                PlayerPrefs.SetString("LeaveTime", strCurTime);
                TapDB.onStop();
            }
            else
            {
                // The key is absent when no pause has been recorded since Awake deleted it.
                if (PlayerPrefs.HasKey("LeaveTime"))
                {
                    string strStopTime = PlayerPrefs.GetString("LeaveTime");
                    DateTime stopDate = DateTime.Parse(strStopTime);
                    TimeSpan leaveTimeSpan = DateTime.Now - stopDate;
                    // Example: pausing at 12:00:00 and resuming at 12:00:50 gives 50 seconds and
                    // resets the game; resuming at 12:00:30 gives 30 seconds and only resyncs
                    // server time.
                    if (leaveTimeSpan.TotalSeconds >= 45.0f)
                    {
                        //重置游戏
                        ResetGame(new object[] { true });
                    }
                    else
                    {
                        MMSingleton<ReflectionManager>.Instance.UpdateServerTime();
                    }
                }
                TapDB.onResume();
            }
        }
    }
}
