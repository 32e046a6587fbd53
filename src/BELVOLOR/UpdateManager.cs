/*
 * Runs the update check as a state machine that OnUpdate advances, called repeatedly by the owner
 * after Initialize. First, the app setting decides whether the client itself must be updated.
 * Next, the res setting compares resource versions, and a matching compressed package is used if
 * the server lists one; otherwise SingleResUpdater fetches the changed files. Within each phase,
 * Prepare starts an asynchronous download and switches to Processing at once, the completion
 * callback sets PostProcess, and the next tick acts on the result. Listeners get progress and
 * outcomes through UpdateEvents with one shared UpdatingEventArgs, and reaching phase None closes
 * all downloaders and saves the local res setting if it was marked changed.
 */
using MMLib;
using System;
using System.IO;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;
using BestHTTP;

namespace BELVOLOR
{
    public class UpdateManager : MMSingleton<UpdateManager>
    {
        /// <summary>
        /// None stops OnUpdate from doing anything; as the enum default, it is also the phase
        /// before Initialize runs.
        /// </summary>
        public enum EPhaseType
        {
            None,                       // 不需要处理状态
            AppVersion,                 // 检查客户端版本
            ResVersion,                 // 检查资源版本
            CompressedPackage,          // 资源压缩包更新阶段
            SingleRes,                  // 单文件资源更新阶段
        }

        /// <summary>
        /// Processing waits for a callback. Finish is set only on error paths, together with phase
        /// None, and no phase acts on it.
        /// </summary>
        public enum EState
        {
            None,                       // 不需要处理状态
            Prepare,                    // 下载时的准备阶段  
            Processing,                 // 进度阶段
            PostProcess,                // 进度完毕之后的阶段
            Finish,
        }

        private EPhaseType      m_CurrentPhase;
        private EState          m_CurrentState;
        private string          m_strServerUrl;

        // 单文件更新
        private SingleResUpdater m_SingleResUpdater;

        // 压缩包更新
        private PackageUpdater  m_PackageUpdater;
        // 跟客户端版本相关的配置文件
        private AppSetting m_LocalAppSetting;
        private AppSetting m_ServerAppSetting;
        private const string APPSETTING_FILENAME = "AppSetting.json";

        // 跟资源版本相关的配置文件(资源清单文件，将在下载完资源后重新写入本地)
        private ResSetting m_LocalResSetting;
        private ResSetting m_ServerResSetting;
        private const string RESSETTING_FILENAME = "ResSetting.json";
        /// <summary>
        /// Set only by ReloadLocalResSetting; SaveLocalResSetting writes only while it is true, so
        /// ChangeToFinshPhase saves nothing on other paths.
        /// </summary>
        private bool m_bModifyResSetting = false;//是否修改资源配置文件了

        // 跟压缩包强相关的清单文件(区分两种压缩包，一种是增量更新的压缩包(依托于当前的资源版本)，一种是第一次安装给用户的压缩包(依托于当前的客户端版本))
        private PackageUpdaterManifest m_ServerPackageUpdaterManifest;
        private const string SERVER_PACKAGE_DIRECTORY = "PackageFiles";
        private const string PACKAGE_UDAPTER_MANIFEST_FILENAME = "PackageUpdaterManifest.json";
        /// <summary>
        /// The package whose FromVersion and ToVersion match the local and server res versions;
        /// HasUpdatePackage chooses it and hands it to PackageUpdater.
        /// </summary>
        private PackageFileEntity m_CurPackageEntity;
        /// <summary>
        /// Every downloader created by GetDownloader stays here until CloseDownloader closes and
        /// clears them, which happens when the chain reaches phase None or when Terminate runs.
        /// </summary>
        private List<SimpleDownloader> m_DownloaderCache = new List<SimpleDownloader>(2);

        /// <summary>
        /// One instance is reused for every event, including those raised through SingleResUpdater;
        /// fields the latest event does not set keep their earlier values.
        /// </summary>
        private UpdatingEventArgs   m_EventArgs = new UpdatingEventArgs();

        public string AppVersion
        {
            get
            {
                // Empty until the local app setting has loaded.
                return m_LocalAppSetting != null ? m_LocalAppSetting.AppVersion : string.Empty;
            }
        }
        public string CurVersion
        {
            get
            {
                // Empty until the local res setting loads; after a finished update it holds the
                // server version copied by ReloadLocalResSetting.
                return m_LocalResSetting != null ? m_LocalResSetting.ResVersion : string.Empty;
            }
        }
        // 更新事件包装器
        public UpdatingEventArgs EventArgs { get { return m_EventArgs; } }
        // 更新事件
        public event Action<UpdatingEventArgs> UpdateEvents;

        public UpdateManager()
        {
        }

        public void Initialize()
        {
            // Must run before OnUpdate is first called: the phase defaults to None, so ticks do
            // nothing until this sets AppVersion and Prepare.
            m_strServerUrl = GameSettings.GetInstance().URL_Resource;
            MMLogger.Log(m_strServerUrl);
            m_CurrentPhase = EPhaseType.AppVersion;
            m_CurrentState = EState.Prepare;
		    if( !Directory.Exists(ResourceManager.DownloadPath) ) {
			    Directory.CreateDirectory(ResourceManager.DownloadPath);
			}
        }


        public void OnUpdate()
        {
            if (m_CurrentPhase == EPhaseType.None)
                return;

            switch (m_CurrentPhase)
            {
                case EPhaseType.AppVersion:
                    ProcessAppVersion();
                    break;
                case EPhaseType.ResVersion:
                    ProcessResVersion();
                    break;
                case EPhaseType.CompressedPackage:
                    ProcessCompressedPackage();
                    break;
                case EPhaseType.SingleRes:
                    ProcessSingleRes();
                    break;
                default:
                    break;
            }
        }


        public void Terminate()
        {
            // Phase None is set first so that later ticks do nothing. SingleResUpdater.Terminate
            // finishes without calling OnSingleResFinish, so this state is not changed back.
            ChangeToFinshPhase();
            CloseDownloader();
            if (m_PackageUpdater != null)
            {
                m_PackageUpdater.Terminate();
                m_PackageUpdater = null;
            }
            if (m_SingleResUpdater != null)
            {
                m_SingleResUpdater.Terminate();
                m_SingleResUpdater = null;
            }
        }

        /// <summary>
        /// Null entries are skipped, and the list is cleared afterwards so closed downloaders are
        /// not closed again.
        /// </summary>
        private void CloseDownloader()
        {
            foreach (var item in m_DownloaderCache)
            {
                if(item == null)
                {
                    continue;
                }
                item.Close();
            }
            m_DownloaderCache.Clear();
        }
        #region phase AppVersion begin
        private void ProcessAppVersion()
        {
            switch (m_CurrentState)
            {
                case EState.Prepare:
                    // LoadServerAppSetting sets Processing before its download starts, so the next
                    // tick does not send a second request.
                    LoadAppSetting();
                    break;
                case EState.Processing:
                    break;
                case EState.PostProcess:
                    PostProcessAppVersion();
                    break;
                case EState.Finish:
                    break;
            }
        }

        private void LoadAppSetting()
        {
            if (!Directory.Exists(ResourceManager.DownloadPath))
            {
                Directory.CreateDirectory(ResourceManager.DownloadPath);
            }
            // Only the server copy is requested here; the local copy is read later, from the
            // download callback.
            LoadServerAppSetting();
        }

        private void LoadServerAppSetting()
        {
            m_CurrentState = EState.Processing;
            string url = string.Format("{0}/{1}", m_strServerUrl, APPSETTING_FILENAME);
            SimpleDownloader downloader = GetDownloader();
            downloader.StartDownload(url, OnDownloadServerAppSettingFinish);
        }

        private void OnDownloadServerAppSettingFinish(bool bSuccess, byte[] data)
        {
            // An empty body leaves m_ServerAppSetting as it was (null on a first run), and
            // ShouldUpdateAPP then reports that a client update is needed.
            if (bSuccess)
            {
                string content = System.Text.Encoding.UTF8.GetString(data, 0, data.Length);
                if (!string.IsNullOrEmpty(content))
                {
                    m_ServerAppSetting = JsonHelper.Deserialize<AppSetting>(content);
                }
                LoadLocalAppSetting();
            }
            else
            {
                InvokeErrorToUI();
                ChangePhaseWhenError();
            }
        }

        private void LoadLocalAppSetting()
        {
            // The local app setting comes only from LoadTextWWWSync and never from DownloadPath,
            // unlike the res setting. A missing or empty result is an error that ends the whole
            // chain.
            string content = MMSingleton<ResourceManager>.Instance.LoadTextWWWSync(APPSETTING_FILENAME);
            if (!string.IsNullOrEmpty(content))
            {
                m_LocalAppSetting = JsonHelper.Deserialize<AppSetting>(content);
            }
            else
            {
                m_LocalAppSetting = null;
            }

            if (m_LocalAppSetting != null)//成功
            {
                m_CurrentState = EState.PostProcess;//next phase
            }
            else
            {
                InvokeErrorToUI();
                ChangePhaseWhenError();
            }
        }

        private void PostProcessAppVersion()
        {
            if (ShouldUpdateAPP())
            {
                // 提示更新app
                MMLogger.Log("需要更新客户端");
                // Listeners receive PROGRAM_VERSION_UNMATCH and the chain ends; no resource phase
                // runs.
                EventArgs.Status = UpdateStatus.PROGRAM_VERSION_UNMATCH;
                InvokeEvent();
                ChangeToFinshPhase();
            }
            else
            {
                ChangePhase(EPhaseType.ResVersion, EState.Prepare);
            }
        }

        private bool ShouldUpdateAPP()
        {
            // A missing setting forces the client update prompt, but an empty version string on
            // either side skips it. Example: local "1.2.0" against server "1.3" compares 2 < 3 and
            // returns true.
            if(m_LocalAppSetting == null || m_ServerAppSetting == null)
            {
                return true;
            }
            if(string.IsNullOrEmpty(m_ServerAppSetting.AppVersion) || string.IsNullOrEmpty(m_LocalAppSetting.AppVersion))
            {
                return false;
            }
            return CompareVersionNumber(m_LocalAppSetting.AppVersion, m_ServerAppSetting.AppVersion) < 0;
        }
        #endregion

        #region phase ResVersion begin
        private void ProcessResVersion()
        {
            switch (m_CurrentState)
            {
                case EState.Prepare:
                    LoadResSetting();
                    break;
                case EState.Processing:
                    break;
                case EState.PostProcess:
                    PostProcessResVersion();
                    break;
                case EState.Finish:
                    break;
            }
        }

        private void LoadResSetting()
        {
            LoadServerResSetting();
        }

        private void LoadServerResSetting()
        {
            // Processing is set before the request for the same reason as in LoadServerAppSetting.
            m_CurrentState = EState.Processing;
            string url = string.Format("{0}/{1}", m_strServerUrl, RESSETTING_FILENAME);
            SimpleDownloader downloader = GetDownloader();
            downloader.StartDownload(url, OnDownloadServerResSettingFinish);
        }

        private void OnDownloadServerResSettingFinish(bool bSuccess, byte[] data)
        {
            if (bSuccess)
            {
                string content = System.Text.Encoding.UTF8.GetString(data, 0, data.Length);
                // An empty body leaves m_ServerResSetting as it was, which is null on a first run,
                // and LoadLocalResSetting then treats the run as an error.
                if (!string.IsNullOrEmpty(content))
                {
                    m_ServerResSetting = JsonHelper.Deserialize<ResSetting>(content);
                }
                LoadLocalResSetting();
            }
            else
            {
                InvokeErrorToUI();
                ChangePhaseWhenError();
            }
        }

        private void LoadLocalResSetting()
        {
            string content = string.Empty;
            // 下载目录开始查找(如果客户端有现有的服务器url提供的客户端清单，则优先)
            string localManifestPath = ResourceManager.DownloadPath + "/" + RESSETTING_FILENAME;
            // A res setting saved by an earlier update in DownloadPath is preferred over the copy
            // read by LoadTextWWWSync.
            if (File.Exists(localManifestPath))
            {
                content = File.ReadAllText(localManifestPath);
            }
            else
            {
                content = MMSingleton<ResourceManager>.Instance.LoadTextWWWSync(RESSETTING_FILENAME);
            }
            if (!string.IsNullOrEmpty(content))
            {
                m_LocalResSetting = JsonHelper.Deserialize<ResSetting>(content);
            }
            else
            {
                m_LocalResSetting = null;
            }

            // Both settings are required, since ShouldCheckResUpdate and HasUpdatePackage read
            // both versions.
            if (m_LocalResSetting != null && m_ServerResSetting != null)//成功
            {
                // 显示本地版本号
                EventArgs.Status = UpdateStatus.GET_CUR_VERSION;
                EventArgs.Msg = m_LocalResSetting.ResVersion;
                InvokeEvent();

                m_CurrentState = EState.PostProcess;//next phase
            }
            else
            {
                InvokeErrorToUI();
                ChangePhaseWhenError();
            }
        }

        private void ReloadLocalResSetting(bool hasUpdate)
        {
            // The phase ends first; its save call does nothing because the flag is still clear, so
            // the explicit save after copying the version is the one that writes the file.
            ChangeToFinshPhase();
            m_bModifyResSetting = true;
            m_LocalResSetting.ResVersion = m_ServerResSetting.ResVersion;
            SaveLocalResSetting();
            if(hasUpdate)
            {
                EventArgs.Status = UpdateStatus.UPDATE_FINISH;
                InvokeEvent();
            }
        }

        private void SaveLocalResSetting()
        {
            if (m_bModifyResSetting)
            {
                if (m_ServerResSetting != null && m_LocalResSetting != null)
                {
                    string resSettingJson = JsonHelper.Serialize(m_LocalResSetting, true);
                    if (!string.IsNullOrEmpty(resSettingJson))
                    {
                        string filePath = ResourceManager.DownloadPath + "/" + RESSETTING_FILENAME;
                        File.WriteAllText(filePath, resSettingJson);
                        MMLogger.Log("保存本地资源配置");
                    }
                }
                m_bModifyResSetting = false;
            }
        }

        private void PostProcessResVersion()
        {
            if (ShouldCheckResUpdate())
            {
                // 如果有更新就开始更新
                ChangePhase(EPhaseType.CompressedPackage, EState.Prepare);
            }
            else
            {
                MMLogger.Log("NO_SOURCE_UPDATE");
                EventArgs.Status = UpdateStatus.NO_UPDATE;
                InvokeEvent();
                ChangeToFinshPhase();
            }
        }

        private bool ShouldCheckResUpdate()
        {
            MMLogger.Log(string.Format("ResVersion:local={0},server={1}", m_LocalResSetting.ResVersion, m_ServerResSetting.ResVersion));
            // Only a server version higher than the local one starts an update; an equal or lower
            // one reports NO_UPDATE.
            return CompareVersionNumber(m_LocalResSetting.ResVersion, m_ServerResSetting.ResVersion) < 0;
        }
        #endregion

        /// <summary>
        /// Returns Mini when the chosen package starts from the manifest's BaseVersion, Normal for
        /// any other start version, and None before a package has been chosen.
        /// </summary>
        public EPackageFileType GetPackageFileType()
        {
            if(m_CurPackageEntity == null || m_ServerPackageUpdaterManifest == null)
            {
                return EPackageFileType.None;
            }
            if (m_CurPackageEntity.FromVersion == m_ServerPackageUpdaterManifest.BaseVersion)
            {
                return EPackageFileType.Mini;
            }
            else
            {
                return EPackageFileType.Normal;
            }
        }
        #region phase CompressedPackage begin
        private void ProcessCompressedPackage()
        {
            switch (m_CurrentState)
            {
                case EState.Prepare:
                    LoadPackageUpdaterManifest();
                    break;
                case EState.Processing:
                    // While a package is being applied, PackageUpdater is ticked from here until
                    // OnPackageUpdaterFinish moves the state on.
                    if (m_PackageUpdater != null)
                    {
                        m_PackageUpdater.OnUpdate();
                    }
                    break;
                case EState.PostProcess:
                    PostProcessCompressedPackage();
                    break;
                case EState.Finish:
                    break;
            }
        }
        private void LoadPackageUpdaterManifest()
        {
            m_CurrentState = EState.Processing;
            string url = string.Format("{0}/{1}", m_strServerUrl, PACKAGE_UDAPTER_MANIFEST_FILENAME);
            SimpleDownloader downloader = GetDownloader();
            downloader.StartDownload(url, OnDownloadPackageUpdaterManifestFinish);
        }
        private void OnDownloadPackageUpdaterManifestFinish(bool bSuccess, byte[] data)
        {
            if (bSuccess)
            {
                string content = System.Text.Encoding.UTF8.GetString(data, 0, data.Length);
                if (!string.IsNullOrEmpty(content))
                {
                    // Empty content keeps the previous manifest, null on a first run, so
                    // HasUpdatePackage finds nothing and the single-file path runs.
                    m_ServerPackageUpdaterManifest = JsonHelper.Deserialize<PackageUpdaterManifest>(content);
                }
                if (HasUpdatePackage())
                {
                    MMLogger.Log("存在资源更新包: " + m_CurPackageEntity.FileName);
                    string downloadUrl = string.Format("{0}/{1}", m_strServerUrl, SERVER_PACKAGE_DIRECTORY);
                    // The state stays Processing; from here on, this manager ticks the package
                    // updater and waits for its finish callback.
                    m_PackageUpdater = new PackageUpdater(downloadUrl, m_CurPackageEntity, OnPackageUpdaterFinish);
                }
                else
                {
                    MMLogger.Log("不存在资源更新包,接下来使用单文件更新");
                    ChangePhase(EPhaseType.SingleRes, EState.Prepare);
                    m_PackageUpdater = null;
                }
            }
            else
            {
                InvokeErrorToUI();
                ChangePhaseWhenError();
            }
        }
        private void OnPackageUpdaterFinish(bool bSuccess)
        {
            // On success, the new res version is applied on the next tick; on failure, the chain
            // ends without touching the local res setting.
            if (bSuccess)
            {
                m_CurrentState = EState.PostProcess;
            }
            else
            {
                ChangeToFinshPhase();
            }
        }
        private void PostProcessCompressedPackage()
        {
            MMLogger.Log("压缩包处理完毕,接下来使用刷新一下本地资源配置");
            ReloadLocalResSetting(true);
        }
        private bool HasUpdatePackage()
        {
            m_CurPackageEntity = null;
            if(m_ServerPackageUpdaterManifest != null)
            {
                for (var i = 0; i < m_ServerPackageUpdaterManifest.Files.Count; ++i)
                {
                    var item = m_ServerPackageUpdaterManifest.Files[i];
                    // Both versions must match exactly as strings. For local "1.0.3" and server
                    // "1.0.5" an entry from "1.0.3" to "1.0.5" is required; entries 1.0.3→1.0.4
                    // and 1.0.4→1.0.5 are not chained, and the first exact match wins.
                    if (item.FromVersion == m_LocalResSetting.ResVersion
                        && item.ToVersion == m_ServerResSetting.ResVersion)
                    {
                        m_CurPackageEntity = item;
                        break;
                    }
                }
            }            
            return m_CurPackageEntity != null;
        }
        #endregion

        #region phase SingleRes begin
        private void ProcessSingleRes()
        {
            switch (m_CurrentState)
            {
                case EState.Prepare:
                    // Constructing the updater starts its manifest download at once. Processing is
                    // set in the same tick so that no second updater is created, and it stays in
                    // Processing until OnSingleResFinish.
                    m_SingleResUpdater = new SingleResUpdater(m_strServerUrl, OnSingleResFinish);
                    m_CurrentState = EState.Processing;
                    break;
                case EState.Processing:
                    break;
                case EState.PostProcess:
                    PostProcessSingleRes();
                    break;
                case EState.Finish:
                    break;
            }
        }
        private void OnSingleResFinish(bool updateSuccess, bool hasUpdate)
        {
            // Success with files downloaded waits for the next tick to save the new version and
            // raise UPDATE_FINISH. Success with nothing to download saves it straight away without
            // a further event, since SingleResUpdater already raised NO_UPDATE. Failure ends the
            // chain without saving the version.
            if (updateSuccess)
            {
                if (hasUpdate)
                {
                    m_CurrentState = EState.PostProcess;
                }
                else
                {
                    ReloadLocalResSetting(false);
                }
            }
            else
            {
                ChangeToFinshPhase();
            }
        }
        private void PostProcessSingleRes()
        {
            MMLogger.Log("单文件更新完毕,接下来使用刷新一下本地资源配置");
            ReloadLocalResSetting(true);
        }
        #endregion

        private SimpleDownloader GetDownloader()
        {
            // A new downloader is made for each request, and none is reused.
            SimpleDownloader downloader = new SimpleDownloader();
            m_DownloaderCache.Add(downloader);
            return downloader;
        }

        private void InvokeErrorToUI()
        {
            EventArgs.Status = UpdateStatus.ERROR_OCCUR;
            EventArgs.Msg = LocalizationHelper.FormatString("Local_Pre_11");//第11条更新错误描述
            InvokeEvent();
        }

        /// <summary>
        /// Used on every download or parse failure, after InvokeErrorToUI has raised ERROR_OCCUR.
        /// </summary>
        private void ChangePhaseWhenError()
        {
            m_CurrentState = EState.Finish;
            ChangeToFinshPhase();
        }

        private void ChangeToFinshPhase()
        {
            // Phase None stops OnUpdate. Every open downloader is closed, and the res setting is
            // saved only if ReloadLocalResSetting marked it.
            m_CurrentPhase = EPhaseType.None;
            this.CloseDownloader();
            this.SaveLocalResSetting();
        }

        private void ChangePhase(EPhaseType phaseType, EState state)
        {
            m_CurrentPhase = phaseType;
            m_CurrentState = state;
        }

        /// <summary>
        /// Public so that SingleResUpdater can raise its status through this manager; it always
        /// sends the shared m_EventArgs.
        /// </summary>
        public void InvokeEvent()
        {
            if (UpdateEvents != null)
            {
                UpdateEvents(EventArgs);
            }
        }

        public void StartUpdating()
        {
            // Forwards only while a package or single-file update is in progress; in any other
            // phase, or before the updater exists, the call does nothing.
            if (m_CurrentPhase == EPhaseType.CompressedPackage)
            {
                if (m_PackageUpdater != null)
                {
                    m_PackageUpdater.StartUpdating();
                }
            }
            else if (m_CurrentPhase == EPhaseType.SingleRes)
            {
                if (m_SingleResUpdater != null)
                {
                    m_SingleResUpdater.StartUpdating();
                }
            }
        }

        /// <summary>
        /// 判断两个版本号的大小
        /// </summary>
        /// <param name="lhs"></param>
        /// <param name="rhs"></param>
        /// <returns>  lhs > rsh => 1/ lhs==rhs =>0/ lhs<rhs =>-1</returns>
        public int CompareVersionNumber(string lhs, string rhs)
        {
            // Parts are compared as integers, so "1.10" is greater than "1.9". int.Parse throws on
            // an empty or non-numeric part such as "1.2a", and a null argument throws on Split.
            string[] v1 = lhs.Split('.');
            string[] v2 = rhs.Split('.');
            // A missing part counts as 0, so "1.2" < "1.2.1" and "1.2" == "1.2.0".
            int maxLen = v1.Length > v2.Length ? v1.Length : v2.Length;
            for (var i = 0; i < maxLen; i++)
            {
                int v1Val = i < v1.Length ? int.Parse(v1[i]) : 0;
                int v2Val = i < v2.Length ? int.Parse(v2[i]) : 0;
                if (v1Val > v2Val)
                {
                    return 1;
                }
                else if (v1Val < v2Val)
                {
                    return -1;
                }
            }
            return 0;
        }
    }
}
