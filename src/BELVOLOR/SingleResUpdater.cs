/*
 * Brings the downloaded resource folders up to date one file at a time, by comparing two
 * manifests. The constructor creates the download folders and requests the server manifest over
 * HTTP. That callback then loads the local manifest, preferring the DownloadPath copy over the app
 * content copy, and CheckUpdate compares the two by file name and MD5 to build a queue. If the
 * queue has entries, the shared UpdatingEventArgs reports HAVE_UPDATE and nothing more happens
 * until StartUpdating, after which downloads run strictly one after another. Each completion
 * writes the file, records it in the local manifest and starts the next, and OnFinish saves the
 * manifest if it changed before reporting success and whether anything was downloaded.
 */
using MMLib;
using System;
using System.IO;
using System.Collections.Generic;
using UnityEngine;
using BestHTTP;

namespace BELVOLOR
{
    public class SingleResUpdater
    {
        private UpdaterManifest m_LocalUpdateManifest = null;           //本地的更新清单文件，每次热更新完毕后刷新
        private UpdaterManifest m_ServerUpdateManifest = null;          //服务器更新清单文件
        /// <summary>
        /// Raw text of the server manifest as received; it is read only while
        /// FinishLoadServerManifest parses it.
        /// </summary>
        private string m_strServerUpdateManifestContent = null;
        private const string UPDATER_MANIFEST_FILE_NAME = "UpdaterManifest.json";
        /// <summary>
        /// Entries still to download, filled by GetUpdateABList in server manifest order and
        /// drained by LoadNextRes; it stays null until CheckUpdate runs.
        /// </summary>
        private Queue<UpdateFileEntity> _updateResList = null;

        private string          m_strServerUrl;
        private string          m_strServerManifestUrl;
        private string          m_strServerAssetBundleDirUrl;
        private string          m_strServerConfigDirUrl;
        /// <summary>
        /// Consecutive failures, shared by the server manifest request and the file downloads and
        /// reset to 0 on any success. A retry happens while the count is at most 3 before it is
        /// incremented, so one request is sent up to five times: the first try plus four retries.
        /// </summary>
        private int _failCount = 0;
        /// <summary>
        /// _totalCount, _start and _end split progress evenly across files: with 4 files the first
        /// spans 0 to 0.25 and the second 0.25 to 0.5, and a retry reuses the same span.
        /// </summary>
        private float _totalCount = 0;
        private float _start = 0f;
        private float _end = 0f;
        /// <summary>
        /// Entry currently being downloaded; a failed download re-sends this entry.
        /// </summary>
        private UpdateFileEntity _curLoading;
        /// <summary>
        /// Bytes of fully downloaded files; progress events add the current file's received bytes
        /// to this total.
        /// </summary>
        private UInt64 m_nAlreadyDownloadSize = 0;
        private bool                m_bLocalManifestModify = false; //本地清单修改了
        /// <summary>
        /// Forwards to the manager's single UpdatingEventArgs, so every Status or Msg set here is
        /// on the object the manager's listeners receive.
        /// </summary>
        public UpdatingEventArgs EventArgs     {  get { return MMSingleton<UpdateManager>.Instance.EventArgs; } }
        /// <summary>
        /// Only the latest request is held: each new download replaces it, and Terminate aborts
        /// whichever request this is at the time.
        /// </summary>
        private BestHTTP.HTTPRequest    m_CurDownloadRequest = null;
        private bool                    m_bEnable = true;//是否处于开启状态
        private bool                    m_bCloseDownload = false;//是否关闭下载补丁
        private bool m_HasDownloadExpensionResSuccess = false;//是否下载了扩展资源成功
        private Action<bool, bool> m_OnFinishCallback;
        /// <summary>
        /// Sum of FileSize over the queued entries, recomputed by GetUpdateABList and reported as
        /// TotalSize with HAVE_UPDATE.
        /// </summary>
        private long m_NeedDownloadSize = 0;
        /// <summary>
        /// Entries of FileType 1 are fetched from serverUrl itself and all others from its Bundles
        /// folder. The final LoadManifest call starts a network request, so the finish callback can
        /// fire at any time after construction.
        /// </summary>
        public SingleResUpdater(string serverUrl, Action<bool, bool> onFinishCallback)
        {
            m_strServerUrl = serverUrl;
            MMLogger.Log("URL_Resource: " + m_strServerUrl);
            m_strServerManifestUrl = m_strServerUrl + "/UpdaterManifest.json";
            m_strServerConfigDirUrl = m_strServerUrl;
            m_strServerAssetBundleDirUrl = m_strServerUrl + "/Bundles";

			m_bLocalManifestModify = false;
			m_CurDownloadRequest = null;
            m_bEnable = true;
            m_bCloseDownload = false;

            m_OnFinishCallback = onFinishCallback;
            LoadManifest();
        }
		/// <summary>
		/// 终止检查下载新版本过程
		/// </summary>
		public void Terminate()
		{
			// Clearing m_bEnable makes a pending manifest callback return early, and
			// m_bCloseDownload makes DownloadUpdateRes refuse any new request.
			m_bEnable = false;
			m_bCloseDownload = true;
			if( m_CurDownloadRequest != null ) {
				// Exceptions from Abort are swallowed so that shutdown still reaches OnFinish.
				try { 
					m_CurDownloadRequest.Abort(); 
				}
				catch {
				}
				
				m_CurDownloadRequest = null;
			}

            // bCallback is false here, so the owner's callback is not invoked; only a modified
            // local manifest gets saved.
            OnFinish(false, false, false);
		}
		/// <summary>
		/// 加载本地Update清单
		/// </summary>
		private void LoadManifest()
		{
			// Both folders must exist before OnDownloadFinish or SaveLocalUpdateManifest write
			// files into them.
			if( !Directory.Exists(ResourceManager.DownloadPath) ) {
				Directory.CreateDirectory(ResourceManager.DownloadPath);
			}
			if( !Directory.Exists(ResourceManager.DownloadBundlesPath) ) {
				Directory.CreateDirectory(ResourceManager.DownloadBundlesPath);
			}
			
            // The local manifest is not read here; it is loaded only after the server manifest
            // arrives, from FinishLoadServerManifest.
            LoadServerManifest();
		}
        private void LoadLocalManifest()
        {
            string content = string.Empty;
			// 下载目录开始查找(如果客户端有现有的服务器url提供的客户端清单，则优先)
            string localManifestPath = ResourceManager.DownloadPath + "/" + UPDATER_MANIFEST_FILE_NAME;
            // A manifest saved by an earlier update in DownloadPath takes priority over the
            // shipped one. This branch completes synchronously, while the other branch completes
            // later in OnFinishLoadLocalManifest.
            if (File.Exists(localManifestPath))
            {
                content = File.ReadAllText(localManifestPath);
                HandleLocalManifestAfterLoad(content);
            }
            else
            {
                localManifestPath = ResourceManager.AppContentWWWPath + "/" + UPDATER_MANIFEST_FILE_NAME;
                MMSingleton<ResourceManager>.Instance.LoadResourceWWW(localManifestPath, OnFinishLoadLocalManifest);
            }

        }
        private void OnFinishLoadLocalManifest(WWW www)
        {
            // Failing to read the shipped manifest is fatal: it reports ERROR_OCCUR and finishes
            // with success false. The log line prints whatever Msg held before Msg is overwritten.
            if (!string.IsNullOrEmpty(www.error))
            {
                MMLogger.LogError(this.EventArgs.Msg + ", " + www.error);

				EventArgs.Status = UpdateStatus.ERROR_OCCUR;
				EventArgs.Msg = LocalizationHelper.FormatString("Local_Pre_11");//第11条更新错误描述
				InvokeEvent(EventArgs);

                OnFinish(false, false, true);
                return;
            }
            string content = System.Text.Encoding.UTF8.GetString(www.bytes, 0, www.bytes.Length);
            HandleLocalManifestAfterLoad(content);
        }
        private void HandleLocalManifestAfterLoad(string localUpdateManifestContent)
        {
            // Empty content leaves the local manifest null, and every server entry is then treated
            // as new and queued.
            m_LocalUpdateManifest = null;
            if (!string.IsNullOrEmpty(localUpdateManifestContent))
            {
                m_LocalUpdateManifest = JsonHelper.Deserialize<UpdaterManifest>(localUpdateManifestContent);
            }

            HandleAfterLoadAllManifest();

        }
        /// <summary>
        /// 下载远端清单文件
        /// </summary>
        private void LoadServerManifest()
        {
            // Each send replaces m_CurDownloadRequest; both the request timeout and the connect
            // timeout are 8 seconds.
            m_CurDownloadRequest = new HTTPRequest(new System.Uri(m_strServerManifestUrl));
            m_CurDownloadRequest.MethodType = BestHTTP.HTTPMethods.Get;
            m_CurDownloadRequest.Timeout = new TimeSpan(0, 0, 8);
            
            m_CurDownloadRequest.ConnectTimeout = new TimeSpan(0, 0, 8);
            m_CurDownloadRequest.Send();

            m_CurDownloadRequest.Callback = FinishLoadServerManifest;
        }
		/// <summary>
		/// 处理服务器传回来的清单文件，需要下载的
		/// </summary>
		private void FinishLoadServerManifest(BestHTTP.HTTPRequest originalRequest, BestHTTP.HTTPResponse response)
		{
            // After Terminate an aborted request neither retries nor finishes.
            if (!m_bEnable)
            {
                return;
            }
			// A missing response and a non-success status both count as a failed attempt;
			// _failCount sets the retry limit.
			if( response == null || !response.IsSuccess ) {
                MMLogger.LogError("download server manifest fail : tring again: " + (response != null ? response.Message : "unknown"));
				if (_failCount <= 3)
                {
                    _failCount++;
                    LoadServerManifest();
                }
                else
                {
					EventArgs.Status = UpdateStatus.ERROR_OCCUR;
					EventArgs.Msg = LocalizationHelper.FormatString("Local_Pre_11");//第11条更新错误描述
					InvokeEvent(EventArgs);

					OnFinish(false, false, true);
				}

				return;
			}
			else
            {
                _failCount = 0;
            }
			
			MMLogger.Log( "finish downloading server manifest" );
			m_strServerUpdateManifestContent = System.Text.Encoding.UTF8.GetString(response.Data, 0, response.Data.Length);
			
			// 解析文件
			m_ServerUpdateManifest = null;
			// An empty body leaves the server manifest null, so GetUpdateABList returns an empty
			// queue and the result is NO_UPDATE rather than an error.
			if( !string.IsNullOrEmpty(m_strServerUpdateManifestContent) ) {
				m_ServerUpdateManifest = JsonHelper.Deserialize<UpdaterManifest>(m_strServerUpdateManifestContent);
			}
		    HandleAfterLoadServerManifest();
		}
        private void HandleAfterLoadServerManifest()
        {
            // Loading the local manifest starts only here, so both manifests are present before
            // CheckUpdate runs.
            LoadLocalManifest();
        }
        private void HandleAfterLoadAllManifest()
        {
            CheckUpdate();
        }

        /// <summary>
        /// Call this only after CheckUpdate has reported HAVE_UPDATE, because the queue built there
        /// must already exist.
        /// </summary>
        public void StartUpdating()
        {
            StartDownloadUpdateRes();
        }
        private void InvokeEvent(UpdatingEventArgs args)
        {
            // The args parameter is not passed on; the manager raises its event with its own
            // UpdatingEventArgs, which is the same object that EventArgs returns.
            MMSingleton<UpdateManager>.Instance.InvokeEvent();
        }
		/// <summary>
		/// 检查是否需要下载新版本
		/// </summary>
		private void CheckUpdate()
		{
            m_NeedDownloadSize = 0;
            MMLogger.Log("CheckUpdate");
            this._updateResList = GetUpdateABList();
            // When there are updates, the updater stops here and waits for StartUpdating; when
            // there are none, it finishes at once with success true and hasUpdate false. Version
            // is read from the server manifest, which is always non-null when the queue has
            // entries.
            if (this._updateResList.Count > 0) 
            {
                EventArgs.Status = UpdateStatus.HAVE_UPDATE;
                EventArgs.TotalSize = (uint)m_NeedDownloadSize;
                EventArgs.Msg = m_ServerUpdateManifest.Version;
                MMLogger.Log("Have Update,to be confirmed");
                this.InvokeEvent(EventArgs);
            } 
            else 
            {
				MMLogger.Log("NO_SOURCE_UPDATE");
                EventArgs.Status = UpdateStatus.NO_UPDATE;
                this.InvokeEvent(EventArgs);
                OnFinish(true, false, true);
            }
		}

        /// <summary>
        /// 更新文件列表 如果需要的更新文件列表为空则无更新
        /// </summary>
        private Queue<UpdateFileEntity> GetUpdateABList()
        {
            Queue<UpdateFileEntity> list = new Queue<UpdateFileEntity>();
            m_NeedDownloadSize = 0;
            if (m_ServerUpdateManifest == null)
            {
                return list;
            }
            // The lookup is rebuilt on every check and is used again later by
            // RefreshLocalUpdateManifest. Dictionary.Add throws if the local manifest lists the
            // same file name twice.
            m_LocalUpdaterManifestDict = new Dictionary<string, UpdateFileEntity>();
            if (m_LocalUpdateManifest != null)
            {
                for (var i = 0; i < m_LocalUpdateManifest.Files.Count; i++)
                {
                    m_LocalUpdaterManifestDict.Add(m_LocalUpdateManifest.Files[i].FileName, m_LocalUpdateManifest.Files[i]);
                }
            }
            //从服务器的清单中找出本地与之MD5不想同并且本地也需要下载的那些AB,来进行更新(先比较有，再比较无的)
            for (var i = 0; i < m_ServerUpdateManifest.Files.Count; i++)
            {
                UpdateFileEntity serverEntity = m_ServerUpdateManifest.Files[i];
                string fileName = serverEntity.FileName;
 
                UpdateFileEntity localEntity = null;
                // Example: with local {a.ab:X, b.ab:Y} and server {a.ab:X, b.ab:Z, c.ab:W}, b.ab
                // is queued because its MD5 differs and c.ab because it is new. a.ab is skipped,
                // and files that exist only locally are never removed.
                if (!m_LocalUpdaterManifestDict.TryGetValue(fileName, out localEntity))
                {
                    list.Enqueue(serverEntity);
                    m_NeedDownloadSize += serverEntity.FileSize;
                    continue;
                }
                if (serverEntity.MD5 != localEntity.MD5)
                {
                    list.Enqueue(serverEntity);
                    m_NeedDownloadSize += serverEntity.FileSize;
                    continue;
                }
            }
            return list;
        }
        /// <summary>
        /// Maps file name to local entry; the values are the same objects held in
        /// m_LocalUpdateManifest.Files, so changing one changes the other.
        /// </summary>
        Dictionary<string, UpdateFileEntity> m_LocalUpdaterManifestDict;

        /// <summary>
        /// 开始进行配置和AB下载
        /// </summary>
        private void StartDownloadUpdateRes()
        {
            // With an empty queue _totalCount is 0, and the float division gives an infinite value
            // instead of throwing; LoadNextRes then finishes immediately.
            m_nAlreadyDownloadSize = 0;
            _totalCount = _updateResList.Count;
            // Starting one step below zero lets LoadNextRes advance the span before every file,
            // including the first.
            _start = -1f / _totalCount;
            _end = 0f;
            LoadNextRes();
        }
        /// <summary>
        /// 更新下一个
        /// </summary>
        private void LoadNextRes()
        {
            if (this._updateResList.Count == 0)
            {
                // OnFinish runs before UPDATE_FINISH is raised, so the owner's callback sees
                // completion first and the local manifest is already saved.
                this.OnFinish(true, true, true);
                EventArgs.Status = UpdateStatus.UPDATE_FINISH;
                InvokeEvent(EventArgs);
            }
            else
            {
                _start += 1f / _totalCount;
                _end += 1f / _totalCount;
                UpdateFileEntity serverEntity = _updateResList.Dequeue();
                _curLoading = serverEntity;
                DownloadUpdateRes(serverEntity, _start, _end);
            }
        }
        private void DownloadUpdateRes(UpdateFileEntity serverEntity, float startProgress, float endProgress)
        {
            // After Terminate no new request is made: a retry or next file requested by a late
            // callback is dropped here, and the chain stops.
            if(m_bCloseDownload) {
				MMLogger.Log( "已经关闭下载更新模块，但是还在请求下载，这里忽略下载请求: "+ serverEntity.FileName );
				return;
			}
            string fileUrl = string.Empty;
            // FileType 1 entries come from the server root and every other type from the Bundles
            // folder; OnDownloadFinish uses the same split for the destination.
            if (serverEntity.FileType == 1)
            {
                fileUrl = m_strServerConfigDirUrl + "/" + serverEntity.FileName;
            }
            else
            {
                fileUrl = m_strServerAssetBundleDirUrl + "/" + serverEntity.FileName;
            }
            m_CurDownloadRequest = new HTTPRequest(new System.Uri(fileUrl));
            m_CurDownloadRequest.MethodType = BestHTTP.HTTPMethods.Get;
            m_CurDownloadRequest.Timeout = new TimeSpan(0, 0, 8);
            
            m_CurDownloadRequest.ConnectTimeout = new TimeSpan(0, 0, 8);
            m_CurDownloadRequest.Send();

            // The handlers capture this entity and its progress span, so a retry through
            // DownloadUpdateRes gets fresh handlers with the same values.
            m_CurDownloadRequest.OnProgress = (HTTPRequest originalRequest, long downloaded, long downloadLength) =>
            {
                OnDownloadProgress(originalRequest, downloaded, downloadLength, startProgress, endProgress);
            };
            m_CurDownloadRequest.Callback = (HTTPRequest originalRequest, HTTPResponse response) =>
            {
                OnDownloadFinish(originalRequest, response, serverEntity);
            };
        }

        private void OnDownloadProgress(BestHTTP.HTTPRequest originalRequest, long downloaded, long downloadLength, float start, float end)
        {
            EventArgs.Status = UpdateStatus.UPDATING;
            // Example: two 1000-byte files done plus 300 bytes of the third received gives NowSize
            // 2300.
            EventArgs.NowSize = m_nAlreadyDownloadSize + (ulong)(downloaded);
            this.InvokeEvent(EventArgs);
        }
        private void OnDownloadFinish(BestHTTP.HTTPRequest originalRequest, BestHTTP.HTTPResponse response, UpdateFileEntity serverEntity)
        {
            if (response == null || !response.IsSuccess)
            {
                MMLogger.LogError(string.Format("download newest res data fail : tring again: {0}. file:{1}", response!=null?response.Message:"unknown", serverEntity!=null?serverEntity.FileName:"unknown"));
                // Retries reuse _curLoading and the current file's span. Once the limit is
                // reached, OnFinish(false, true, true) runs, saving the entries already recorded,
                // before ERROR_OCCUR is raised.
                if (_failCount <= 3)
                {
                    _failCount++;
                    this.DownloadUpdateRes(_curLoading, _start, _end);
                }
                else
                {
					OnFinish(false, true, true);
					
					EventArgs.Status = UpdateStatus.ERROR_OCCUR;
					EventArgs.Msg = LocalizationHelper.FormatString("Local_Pre_11");//第11条更新错误描述
					InvokeEvent(EventArgs);
				}

				return;
            }
            _failCount = 0;
            m_nAlreadyDownloadSize += (UInt32)serverEntity.FileSize;
            MMLogger.Log("download res " + serverEntity.FileName + " finished");

            string destPath = string.Empty;
            if (serverEntity.FileType == 1)
            {
                destPath = ResourceManager.DownloadPath + "/" + serverEntity.FileName;
            }
            else
            {
                destPath = ResourceManager.DownloadBundlesPath + "/" + serverEntity.FileName;
            }
            string destDir = serverEntity.FileType == 1 ? ResourceManager.DownloadPath : ResourceManager.DownloadBundlesPath;
            // A FileName that resolves outside its target folder, such as one containing "../", is
            // rejected, and the update ends as a failure without writing anything.
            if (!IsPathInsideDirectory(destDir, destPath))
            {
                MMLogger.LogError("invalid res file name: " + serverEntity.FileName);
                OnFinish(false, true, true);

                EventArgs.Status = UpdateStatus.ERROR_OCCUR;
                EventArgs.Msg = LocalizationHelper.FormatString("Local_Pre_11");//第11条更新错误描述
                InvokeEvent(EventArgs);
                return;
            }
            // The entry is recorded only after the write, and the local manifest on disk changes
            // only in OnFinish. Files from a run that never reaches OnFinish are therefore
            // compared against the old manifest and fetched again.
            File.WriteAllBytes(destPath, response.Data);
            this.RefreshLocalUpdateManifest(serverEntity);
            this.LoadNextRes();
        }
        private static bool IsPathInsideDirectory(string baseDir, string path)
        {
            // Example: "/data/Bundles/" becomes "/data/Bundles" plus one separator, and
            // "/data/Bundles/../x" resolves to "/data/x", which fails the prefix test. The length
            // test rejects a path equal to the folder itself, and the comparison is ordinal and
            // case-sensitive.
            string baseFull = Path.GetFullPath(baseDir).TrimEnd('/', '\\') + Path.DirectorySeparatorChar;
            string full = Path.GetFullPath(path);
            return full.Length > baseFull.Length && full.StartsWith(baseFull, StringComparison.Ordinal);
        }
        private void OnFinish(bool updateSuccess, bool hasUpdate, bool bCallback)
        {
            // A modified local manifest is written whatever the outcome, including failure and
            // Terminate.
            if (m_bLocalManifestModify)
            {
                this.SaveLocalUpdateManifest();
                m_bLocalManifestModify = false;
            }
            if(bCallback && m_OnFinishCallback != null)
            {
                m_OnFinishCallback(updateSuccess, hasUpdate);
            }

        }
        /// <summary>
        /// 每次下载到一个新资源，就刷新Update清单，每次更新完成会重新保存到本地。
        /// </summary>
        /// <param name="serverEntity"></param>
        private void RefreshLocalUpdateManifest(UpdateFileEntity serverEntity)
        {
            UpdateFileEntity localEntity = null;
            // A missing or empty local manifest starts a new one from the files downloaded.
            if (m_LocalUpdateManifest == null)
            {
                m_LocalUpdateManifest = new UpdaterManifest();
                m_LocalUpdateManifest.Files = new List<UpdateFileEntity>();
            }
            // A null value stored under the name is replaced as well. New entries raise
            // TotalFileCount and are added to both the dictionary and the file list.
            if (!m_LocalUpdaterManifestDict.TryGetValue(serverEntity.FileName, out localEntity) || localEntity == null)
            {
                localEntity = new UpdateFileEntity();
                this.m_LocalUpdateManifest.TotalFileCount++;
                m_LocalUpdaterManifestDict.Add(serverEntity.FileName, localEntity);
                m_LocalUpdateManifest.Files.Add(localEntity);
            }
            // TotalFileSize swaps the old size for the new one: replacing a 100-byte entry with a
            // 150-byte file adds 50.
            m_LocalUpdateManifest.TotalFileSize -= localEntity.FileSize;
            m_LocalUpdateManifest.TotalFileSize += serverEntity.FileSize;
            localEntity.FileName = serverEntity.FileName;
            localEntity.FileSize = serverEntity.FileSize;
            localEntity.FileType = serverEntity.FileType;
            localEntity.MD5 = serverEntity.MD5;
            // Marks the manifest to be saved by the next OnFinish.
            this.m_bLocalManifestModify = true;
        }

        /// <summary>
        /// 保存本地资源配置
        /// </summary>
        private void SaveLocalUpdateManifest()
        {
            // Version and ResManifestType are taken from the server manifest at save time,
            // including saves after a failure; later checks compare files by MD5, not by this
            // version.
            if (this.m_ServerUpdateManifest != null)
            {
                this.m_LocalUpdateManifest.Version = this.m_ServerUpdateManifest.Version;
                this.m_LocalUpdateManifest.ResManifestType = this.m_ServerUpdateManifest.ResManifestType;
            }
            string manifestJsonStr = JsonHelper.Serialize(this.m_LocalUpdateManifest, true);
            if (!string.IsNullOrEmpty(manifestJsonStr))
            {
                string filePath = ResourceManager.DownloadPath + "/" + UPDATER_MANIFEST_FILE_NAME;
                File.WriteAllText(filePath, manifestJsonStr);
            }
            MMLogger.Log("保存本地资源配置");
        }
    }
}
