/*
 * Downloads one resource package from the server to local disk and unpacks it. Each stage is
 * reported through UpdateManager's shared EventArgs, and the work ends with m_OnFinishCallback.
 * The constructor runs OnPrepareFrame, which inspects ResourceManager.DownloadPath: a ".tmp" file
 * means resume or verify, a missing or MD5-mismatched zip means a fresh download, and a matching
 * zip goes straight to unzipping. Downloads start only when StartUpdating is called; streamed
 * fragments are appended to the temp file, then its MD5 is checked and it is renamed and handed to
 * ZIPManager, which reports back through the IUnzipCallback methods. Download failures and
 * Terminate end in OnFinishHandlePackageRes, unzip failures in OnHandleUnzipError, and both close
 * the temp stream and abort the request.
 */
using BestHTTP;
using UnityEngine;
using System.IO;
using MMLib;
using System.Security.Cryptography;
using ICSharpCode.SharpZipLib.Zip;

namespace BELVOLOR
{
    //用于更新单个资源包
    public class PackageUpdater : IUnzipCallback
    {
        /// <summary>
        /// The request currently streaming the package; it is replaced on each retry and set to
        /// null once the finish handlers abort it.
        /// </summary>
        HTTPRequest m_CurDownloadRequest;

        /// <summary>
        /// Added to each progress callback's byte count to form EventArgs.NowSize.
        /// </summary>
        ulong m_nAlreadyDownloadSize = 0;

        /// <summary>
        /// Counts failed download attempts for the whole life of this updater; it is not reset
        /// after a success, so every download it starts draws on the same retry allowance.
        /// </summary>
        int _failCount = 0;

        PackageFileEntity m_CurPackageFileEntity;

        string m_strServerPackageUrl;

        System.Action<bool> m_OnFinishCallback;

        /// <summary>
        /// Cleared by Terminate so that a request failure arriving afterwards no longer triggers
        /// retry handling.
        /// </summary>
        bool m_bActivate = true;

        /// <summary>
        /// The partial download lives at DownloadPath/FileName plus this suffix and becomes
        /// DownloadPath/FileName only after its MD5 matches the entity's.
        /// </summary>
        const string TEMP_SUFFIX = ".tmp";

        public enum EDownloadType
        {
            Normal,
            Resume
        }

        /// <summary>
        /// Chosen in OnPrepareFrame and read by StartDownloadPackageRes and the completion check; a
        /// retry keeps the same value.
        /// </summary>
        EDownloadType m_DownloadType;

        /// <summary>
        /// Read from the temp file's length both in ShouldResumeProcess and when the file is
        /// reopened, and sent as the Range header offset.
        /// </summary>
        long m_TempFilePosition = 0L; //记录断点续传时的位置

        /// <summary>
        /// Open from StartDownloadPackageRes until CloseExpensionResStream; every fragment callback
        /// writes to it, so it must be closed before the file is hashed or renamed.
        /// </summary>
        FileStream m_PackageResTempStream = null; //记录下载的临时文件的流

        float m_BeginDownloadTime;
        /// <summary>
        /// Time of the previous progress callback, used as the start of the interval for the logged
        /// K/s figure.
        /// </summary>
        float m_LastDownloadTime;

        /// <summary>
        /// Runs OnPrepareFrame before returning, so status events, an unzip or even
        /// m_OnFinishCallback can fire while the constructor is still executing; the callback must
        /// already be usable at that point.
        /// </summary>
        public PackageUpdater(string strServerPackageUrl, PackageFileEntity packageFileEntity, System.Action<bool> onFinishCallback)
        {
            m_bActivate = true;
            m_strServerPackageUrl = strServerPackageUrl;
            m_CurPackageFileEntity = packageFileEntity;
            m_OnFinishCallback = onFinishCallback;
            this.m_DownloadType = EDownloadType.Normal;

            OnPrepareFrame();
        }

        /// <summary>
        /// Every read fetches UpdateManager's single instance, so each stage overwrites Status,
        /// sizes and Msg on the same shared object.
        /// </summary>
        private UpdatingEventArgs EventArgs
        {
            get
            {
                return UpdateManager.Instance.EventArgs;
            }
        }

        public void OnUpdate()
        {
        }

        /// <summary>
        /// Picks the next step from what is on disk, in priority order: an existing temp file, then
        /// a missing or mismatched zip, then a matching zip. Only the download branches wait for
        /// StartUpdating; the others continue at once.
        /// </summary>
        void OnPrepareFrame()
        {
            //如果本地资源包存在且不完整,继续断点下载
            if (ShouldResumeProcess())
            {
                //断点续传,如果已经下载完成,经常校验,准备解压
                if (IsResumePackageComplete())
                {
                    // A temp file at least FileSize long needs no request; it goes straight to the
                    // MD5 check in PrepareProcessUnzip, which comes back here if the hash is
                    // wrong.
                    MMLogger.Log("存在完整的缓存压缩包,开始解压:" + m_CurPackageFileEntity.FileName);
                    EventArgs.Status = UpdateStatus.CONTINUE_UNZIP;
                    InvokeEvent(EventArgs);

                    PrepareProcessUnzip();
                }
                else
                {
                    this.m_DownloadType = EDownloadType.Resume;
                    MMLogger.Log("断点续传，请求下载资源包: " + m_CurPackageFileEntity.FileName);
                    EventArgs.Status = UpdateStatus.HAVE_UPDATE;
                    // Example: FileSize 10,000,000 with 4,000,000 bytes already in the temp file
                    // reports TotalSize 6,000,000, the part still to fetch.
                    EventArgs.TotalSize = (ulong)(m_CurPackageFileEntity.FileSize - this.m_TempFilePosition);
                    EventArgs.Msg = m_CurPackageFileEntity.ToVersion;
                    InvokeEvent(EventArgs);
                    MMLogger.Log("Have Update,to be confirmed");
                }
            }
            else if (ShouldDownloadPackageRes()) //如果资源包不存在,初始化下载
            {
                this.m_DownloadType = EDownloadType.Normal;
                MMLogger.Log("请求下载资源包: " + m_CurPackageFileEntity.FileName);
                EventArgs.Status = UpdateStatus.HAVE_UPDATE;
                EventArgs.TotalSize = (uint)m_CurPackageFileEntity.FileSize;
                EventArgs.Msg = m_CurPackageFileEntity.ToVersion;
                InvokeEvent(EventArgs);
                MMLogger.Log("Have Update,to be confirmed");
            }
            else if (ShouldUnzipExpensionRes()) //如果资源包存在,检查是否解压
            {
                // Reached when ShouldDownloadPackageRes found the zip present with a matching MD5,
                // because a mismatched one was deleted there.
                MMLogger.Log("存在未解压的压缩包,开始解压:" + m_CurPackageFileEntity.FileName);
                EventArgs.Status = UpdateStatus.CONTINUE_UNZIP;
                InvokeEvent(EventArgs);
                HandleUnzipExpensionRes();
            }
            else
            {
                OnFinishHandlePackageRes(true, true); //是否需要安装其他资源包,然后选择是否开始包下载
            }
        }

        /// <summary>
        /// Ends the work without calling m_OnFinishCallback, since OnFinishHandlePackageRes is told
        /// not to; the temp file stays on disk for a later resume.
        /// </summary>
        public void Terminate()
        {
            m_bActivate = false;
            OnFinishHandlePackageRes(true, false);
        }

        /// <summary>
        /// Sends the request for the EDownloadType chosen by OnPrepareFrame, which only announces
        /// HAVE_UPDATE and does not start downloading by itself.
        /// </summary>
        public void StartUpdating()
        {
            StartDownloadPackageRes();

            if (UpdateManager.Instance.GetPackageFileType() == EPackageFileType.Mini)
            {
                DataLogMain.OnDownloadFirstPackStart();
            }
        }

        /// <summary>
        /// Returns true when the zip is absent or its MD5 differs from the entity's; in the second
        /// case it deletes the zip first, so only a matching zip is left behind.
        /// </summary>
        bool ShouldDownloadPackageRes()
        {
            //下载之前判断资源包文件是否存在且文件md5是否符合服务器md5,
            string filePath = ResourceManager.DownloadPath + "/" + m_CurPackageFileEntity.FileName;
            if (!File.Exists(filePath))
            {
                return true;
            }
            else
            {
                string md5 = GenerateMD5(filePath);
                if (md5 != m_CurPackageFileEntity.MD5)
                {
                    MMLogger.Log("资源包不匹配，删除旧资源包，并重新下载");
                    File.Delete(filePath);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// True once the temp file already holds FileSize bytes or more.
        /// </summary>
        bool IsResumePackageComplete()
        {
            return this.m_TempFilePosition >= m_CurPackageFileEntity.FileSize;
        }

        /// <summary>
        /// Returns true when a temp file exists and is shorter than int.MaxValue bytes, recording
        /// its length in m_TempFilePosition either way.
        /// </summary>
        bool ShouldResumeProcess()
        {
            //判断因为用户行为而关闭后,是否可以继续下载
            //是否存在下载临时文件及需要继续下载
            string tempZipPath = ResourceManager.DownloadPath + "/" + this.m_CurPackageFileEntity.FileName + TEMP_SUFFIX;
            bool bExits = File.Exists(tempZipPath);
            if (bExits) //检测临时文件大小小于总大小
            {
                using (var tempFileStream = new FileStream(tempZipPath, System.IO.FileMode.Open))
                {
                    this.m_TempFilePosition = tempFileStream.Length;
                }

                // SetRangeHeader takes an int, so a larger offset cannot be requested; returning
                // false sends OnPrepareFrame to its other branches, and a Normal download
                // recreates the temp file with FileMode.Create.
                if (this.m_TempFilePosition >= int.MaxValue)
                {
                    MMLogger.Log("断点续传位置超出int最大值,需要重新下载: " + this.m_TempFilePosition);
                    return false;
                }
            }
            return bExits;
        }

        /// <summary>
        /// Builds the GET for FileName under the server URL, opens the temp file and sends. Each
        /// retry calls it again, so everything it sets is rebuilt here.
        /// </summary>
        void StartDownloadPackageRes()
        {
            string url = string.Format("{0}/{1}", m_strServerPackageUrl, m_CurPackageFileEntity.FileName);
            MMLogger.Log("start download expension res: " + url);
            m_CurDownloadRequest = new HTTPRequest(new System.Uri(url));
            m_CurDownloadRequest.MethodType = HTTPMethods.Get;
            // BestHTTP Timeout covers the whole request, so it allows a large package an hour to
            // arrive; a server that does not answer still fails after the eight-second ConnectTimeout.
            m_CurDownloadRequest.Timeout = new System.TimeSpan(1, 0, 0);
            m_CurDownloadRequest.ConnectTimeout = new System.TimeSpan(0, 0, 8);

            // With UseStreaming, BestHTTP delivers the body in fragments of up to 4096 bytes
            // through repeated Callback calls instead of buffering the whole package in memory.
            m_CurDownloadRequest.UseStreaming = true;
            m_CurDownloadRequest.StreamFragmentSize = 4096;
            m_CurDownloadRequest.DisableCache = true;
            m_BeginDownloadTime = UnityEngine.Time.timeSinceLevelLoad;
            m_LastDownloadTime = m_BeginDownloadTime;

            m_CurDownloadRequest.OnProgress = (originalRequest, downloaded, downloadLength) =>
            {
                OnDownloadPackageResProgress(originalRequest, downloaded, downloadLength);
            };
            m_CurDownloadRequest.Callback = (originalRequest, response) =>
            {
                OnDownloadPackageResFragmentsFinish(originalRequest, response);
            };

            //初始化下载流
            string tempZipPath = ResourceManager.DownloadPath + "/" + this.m_CurPackageFileEntity.FileName + TEMP_SUFFIX;
            // Normal uses FileMode.Create, which truncates any earlier temp file. Resume reopens
            // the file, seeks to its end and requests only the bytes after it; for example, offset
            // 4,000,000 asks the server for byte 4,000,000 onward.
            if (this.m_DownloadType == EDownloadType.Normal)
            {
                m_PackageResTempStream = new FileStream(tempZipPath, System.IO.FileMode.Create);
            }
            else
            {
                m_PackageResTempStream = new FileStream(tempZipPath, System.IO.FileMode.Open);
                this.m_TempFilePosition = m_PackageResTempStream.Length;
                m_PackageResTempStream.Seek(this.m_TempFilePosition, SeekOrigin.Begin);
                m_CurDownloadRequest.SetRangeHeader((int)this.m_TempFilePosition);
            }
            m_CurDownloadRequest.Send();
        }

        void OnDownloadPackageResProgress(HTTPRequest originalRequest, long downloaded, long downloadLength)
        {
            float kb = (ulong)(downloaded - (long)EventArgs.NowSize) / 1024.0f;
            EventArgs.Status = UpdateStatus.UPDATING;
            // downloaded counts only this request's bytes, so after a resume NowSize is measured
            // against the remaining TotalSize set in OnPrepareFrame rather than the full FileSize.
            EventArgs.NowSize = m_nAlreadyDownloadSize + (ulong)downloaded;
            InvokeEvent(EventArgs);
            // The K/s figure divides the logged kilobytes by the seconds since the previous
            // progress call.
            var time = UnityEngine.Time.timeSinceLevelLoad;
            MMLogger.Log(string.Format("download process: {0}/{1} ({2}), {3}K [ {4} K/s ]", EventArgs.NowSize, downloadLength, EventArgs.NowSize * 1.0f / downloadLength, kb, kb / (time - m_LastDownloadTime)));
            m_LastDownloadTime = time;
        }

        /// <summary>
        /// Called repeatedly while streaming: each call appends the available fragments to the temp
        /// file, and only the call with IsStreamingFinished decides success.
        /// </summary>
        void OnDownloadPackageResFragmentsFinish(HTTPRequest originalRequest, HTTPResponse response)
        {
            // A failed response aborts the request; the retry handling in
            // OnDownloadPackageResFinish runs only while the updater is still active, so after
            // Terminate a failure ends here.
            if (response == null || !response.IsSuccess)
            {
                MMLogger.LogError("download failure,abort request: " + (response != null ? response.Message : "unknown"));
                if (originalRequest != null)
                {
                    originalRequest.Abort();
                }
                if (m_bActivate)
                {
                    OnDownloadPackageResFinish(originalRequest, response);
                }

                return;
            }

            // A successful response that yields no fragments is handled the same way as a failed
            // one.
            var fragments = response.GetStreamedFragments();
            if (fragments == null)
            {
                MMLogger.LogError("download failure,abort request: " + (response != null ? response.Message : "unknown"));
                if (originalRequest != null)
                {
                    originalRequest.Abort();
                }
                if (m_bActivate)
                {
                    OnDownloadPackageResFinish(originalRequest, response);
                }

                return;
            }
            // Write the incoming data to the stream
            foreach (var frag in fragments)
            {
                m_PackageResTempStream.Write(frag, 0, frag.Length);
            }

            // Finished?
            if (response.IsStreamingFinished)
            {
                // Compares the bytes this request wrote with its DownloadLength. After a resume, the
                // file also holds the earlier bytes, so they are left out.
                if (m_PackageResTempStream.Length - (this.m_DownloadType == EDownloadType.Resume ? this.m_TempFilePosition : 0L) >= originalRequest.DownloadLength)
                {
                    // Example: resuming at 4,000,000 with DownloadLength 6,000,000 and a file now
                    // 10,000,000 bytes long gives 6,000,000, which passes.
                    MMLogger.Log("download success");
                    OnDownloadPackageResFinish(originalRequest, response);
                }
                else
                {
                    MMLogger.LogError("IsStreamingFinished,but download break");
                    // The temp stream is closed but the file is kept, so the bytes already written
                    // can be resumed by a later updater.
                    OnFinishHandlePackageRes(false, true);
                }
            }
        }

        /// <summary>
        /// Closes the temp stream first so all written bytes are on disk before the file is hashed,
        /// renamed or reopened by a retry.
        /// </summary>
        void OnDownloadPackageResFinish(HTTPRequest originalRequest, HTTPResponse response)
        {
            CloseExpensionResStream();

            if (response == null || !response.IsSuccess)
            {
                MMLogger.LogError(string.Format("download newest res data fail : tring again: {0}. file:{1}", response != null ? response.Message : "unknown", m_CurPackageFileEntity != null ? m_CurPackageFileEntity.FileName : "unknown"));

                // _failCount rises from 0 to 4 while this check passes, so up to four retries
                // follow the first failure before the error is reported. A retry reuses
                // m_DownloadType: Normal truncates the temp file and starts over, while Resume
                // continues from its current length.
                if (_failCount <= 3)
                {
                    ++_failCount;
                    // Without the running BestHTTP update thread, the failure is reported instead
                    // of retried.
                    if (HTTPUpdateDelegator.IsThreadRunning == true)
                    {
                        StartDownloadPackageRes();
                    }
                    else
                    {
                        OnFinishHandlePackageRes(false, true);
                    }
                }
                else
                {
                    OnFinishHandlePackageRes(false, true);
                }

                return;
            }

            if (UpdateManager.Instance.GetPackageFileType() == EPackageFileType.Mini)
            {
                DataLogMain.OnDownloadFirstPackFinish();
            }

            MMLogger.Log("download res " + m_CurPackageFileEntity.FileName + " finished");

            PrepareProcessUnzip();
        }

        /// <summary>
        /// 当包下载完成，校验下载的包是否合格，然后解压
        /// </summary>
        void PrepareProcessUnzip()
        {
            if (ValidateDownloadExpensionRes())
            {
                RenameTempPackageRes();
                if (ShouldUnzipExpensionRes())
                {
                    HandleUnzipExpensionRes();
                }
                else
                {
                    OnFinishHandlePackageRes(false, true);
                }
            }
            else
            {
                // A bad hash deletes the temp file, so the OnPrepareFrame rerun finds no temp
                // file. With no matching zip, it announces HAVE_UPDATE for a fresh Normal download
                // that waits for StartUpdating again.
                RemoveTempPackageRes();
                MMLogger.Log("压缩包不匹配,开始重新下载.");
                //validate error-->download
                OnPrepareFrame();
            }
        }

        /// <summary>
        /// File.Move throws when the destination exists, so a previous zip of the same name is
        /// deleted first.
        /// </summary>
        void RenameTempPackageRes()
        {
            string tempZipPath = ResourceManager.DownloadPath + "/" + this.m_CurPackageFileEntity.FileName + TEMP_SUFFIX;
            string zipPath = ResourceManager.DownloadPath + "/" + this.m_CurPackageFileEntity.FileName;
            if (File.Exists(zipPath))
            {
                File.Delete(zipPath);
            }
            File.Move(tempZipPath, zipPath);
        }

        void RemoveTempPackageRes()
        {
            string tempZipPath = ResourceManager.DownloadPath + "/" + this.m_CurPackageFileEntity.FileName + TEMP_SUFFIX;
            if (File.Exists(tempZipPath))
            {
                File.Delete(tempZipPath);
            }
        }

        /// <summary>
        /// Checks only that the final zip exists; the zip reaches that name after passing an MD5
        /// check, either in ValidateDownloadExpensionRes or in ShouldDownloadPackageRes.
        /// </summary>
        bool ShouldUnzipExpensionRes()
        {
            string zipFile = ResourceManager.DownloadPath + "/" + m_CurPackageFileEntity.FileName;
            return File.Exists(zipFile);
        }

        /// <summary>
        /// Unzips into DownloadPath itself and passes this object as the callback, so ZIPManager
        /// reports progress and the result through OnProgressUnzip and OnFinishedUnzip.
        /// </summary>
        void HandleUnzipExpensionRes()
        {
            if (UpdateManager.Instance.GetPackageFileType() == EPackageFileType.Mini)
            {
                DataLogMain.OnUnzipFirstPackStart();
            }

            MMLogger.Log("start unzip expension res");
            string zipFile = ResourceManager.DownloadPath + "/" + m_CurPackageFileEntity.FileName;
            EventArgs.Status = UpdateStatus.START_UNZIP;
            InvokeEvent(EventArgs);
            ZIPManager.Instance.UnzipFileAsync(zipFile, ResourceManager.DownloadPath, null, this);
        }

        public bool OnPreUnzip(ZipEntry _entry)
        {
            return true;
        }

        public void OnPostUnzip(ZipEntry _entry)
        {

        }

        /// <summary>
        /// Reuses NowSize and TotalSize as entry counts, e.g. 120 of FileCount 300, replacing the
        /// byte sizes from the download stage.
        /// </summary>
        public void OnProgressUnzip(ZipEntry _entry, int nIndex)
        {
            MMLogger.Log("Unzip Progress: " + nIndex + " / " + m_CurPackageFileEntity.FileCount);
            EventArgs.Status = UpdateStatus.UNZIPPING;
            EventArgs.NowSize = (ulong)nIndex;
            EventArgs.TotalSize = (ulong)m_CurPackageFileEntity.FileCount;
            InvokeEvent(EventArgs);
        }

        /// <summary>
        /// On success the zip is deleted before m_OnFinishCallback(true) runs.
        /// </summary>
        public void OnFinishedUnzip(bool success)
        {
            MMLogger.Log("unzip OnFinished: " + success);
            if (success)
            {
                if (UpdateManager.Instance.GetPackageFileType() == EPackageFileType.Mini)
                {
                    DataLogMain.OnUnzipFirstPackFinish();
                }

                RemoveZipExpensionRes();
                OnFinishHandlePackageRes(true, true);
            }
            else
            {
                OnHandleUnzipError();
            }
        }

        /// <summary>
        /// Hashes the temp file, so it must run before RenameTempPackageRes; the comparison is an
        /// exact, case-sensitive string match against the entity's MD5.
        /// </summary>
        bool ValidateDownloadExpensionRes()
        {
            string tempZipPath = ResourceManager.DownloadPath + "/" + this.m_CurPackageFileEntity.FileName + TEMP_SUFFIX;
            string fileMD5 = GenerateMD5(tempZipPath);
            bool bEual = fileMD5 == m_CurPackageFileEntity.MD5;
            MMLogger.Log("验证扩展包,是否匹配服务器: " + bEual);
            return bEual;
        }

        void RemoveZipExpensionRes()
        {
            string zipFile = ResourceManager.DownloadPath + "/" + m_CurPackageFileEntity.FileName;
            File.Delete(zipFile);
            MMLogger.Log("删除扩展包zip资源");
        }

        /// <summary>
        /// Reports ERROR_OCCUR with its own message and always calls m_OnFinishCallback(false) when
        /// it is set. The verified zip is not deleted, so a later updater for the same entity finds
        /// it and unzips again without downloading.
        /// </summary>
        void OnHandleUnzipError()
        {
            EventArgs.Status = UpdateStatus.ERROR_OCCUR;
            EventArgs.Msg = LocalizationHelper.FormatString("Local_Pre_12");
            InvokeEvent(EventArgs);
            CloseExpensionResStream();
            if (m_CurDownloadRequest != null)
            {
                try
                {
                    m_CurDownloadRequest.Abort();
                }
                catch
                {

                }
                m_CurDownloadRequest = null;
            }

            if (m_OnFinishCallback != null)
            {
                //invoke finish evnet
                m_OnFinishCallback(false);
            }
        }

        /// <summary>
        /// Shared exit for downloads and Terminate. When bSuccess is false it first publishes
        /// ERROR_OCCUR. In every case the stream is closed and the request aborted and dropped, and
        /// callback decides whether m_OnFinishCallback receives bSuccess.
        /// </summary>
        void OnFinishHandlePackageRes(bool bSuccess, bool callback)
        {
            if (!bSuccess)
            {
                EventArgs.Status = UpdateStatus.ERROR_OCCUR;
                EventArgs.Msg = LocalizationHelper.FormatString("Local_Pre_11");
                InvokeEvent(EventArgs);
            }

            CloseExpensionResStream();
            if (m_CurDownloadRequest != null)
            {
                // Abort can be reached for a request that has already completed; any exception it
                // throws is ignored so the cleanup continues.
                try
                {
                    m_CurDownloadRequest.Abort();
                }
                catch
                {

                }
                m_CurDownloadRequest = null;
            }

            if (callback && m_OnFinishCallback != null)
            {
                //invoke finish evnet
                m_OnFinishCallback(bSuccess);
            }

        }

        /// <summary>
        /// Setting the field to null makes repeated calls from the several exit paths do nothing.
        /// </summary>
        void CloseExpensionResStream()
        {
            if (m_PackageResTempStream != null)
            {
                m_PackageResTempStream.Flush();
                m_PackageResTempStream.Close();
                m_PackageResTempStream = null;
            }
        }

        /// <summary>
        /// Returns the file's MD5 as uppercase hex without separators, e.g. bytes 0A FF give
        /// "0AFF", or an empty string when the file does not exist.
        /// </summary>
        public static string GenerateMD5(string strFilePath)
        {
            if (!File.Exists(strFilePath))
            {
                return string.Empty;
            }

            string strMd5Value = string.Empty;
            //create md5 instance
            using (FileStream stream = new FileStream(strFilePath, System.IO.FileMode.Open, System.IO.FileAccess.Read))
            {
                var md5 = new MD5CryptoServiceProvider();
                var retVal = md5.ComputeHash(stream);

                strMd5Value = System.BitConverter.ToString(retVal).Replace("-", string.Empty);
            }

            return strMd5Value;
        }

        /// <summary>
        /// Sends a HEAD request for the package URL with eight-second timeouts and hands the
        /// request to OnHeadRequestFinish when it completes.
        /// </summary>
        void ResumeDownload()
        {
            string url = string.Format("{0}/{1}", m_strServerPackageUrl, m_CurPackageFileEntity.FileName);
            HTTPRequest packageDown = new HTTPRequest(new System.Uri(url));
            packageDown.MethodType = HTTPMethods.Head;
            packageDown.Timeout = new System.TimeSpan(0, 0, 8);
            packageDown.ConnectTimeout = new System.TimeSpan(0, 0, 8);
            packageDown.Callback = (originalRequest, response) =>
            {
                OnHeadRequestFinish(originalRequest, response);
            };
            packageDown.Send();
        }

        void OnHeadRequestFinish(HTTPRequest originalRequest, HTTPResponse response)
        {
            IsAcceptRanges(originalRequest);
        }

        /// <summary>
        /// Returns false only when an Accept-Ranges header is present and exactly "none"; a missing
        /// header is logged and still returns true.
        /// </summary>
        bool IsAcceptRanges(HTTPRequest res)
        {
            if (res.HasHeader("Accept-Ranges"))
            {
                string range = res.GetFirstHeaderValue("Accept-Ranges");
                MMLogger.Log("accept-ranges: " + range);

                if (range == "none")
                {
                    return false;
                }
            }
            else
            {
                MMLogger.Log("不支持断点续传");
            }

            return true;
        }

        /// <summary>
        /// Every call site passes the shared EventArgs object, and listeners are notified through
        /// UpdateManager.Instance.InvokeEvent().
        /// </summary>
        void InvokeEvent(UpdatingEventArgs args)
        {

            UpdateManager.Instance.InvokeEvent();
        }
    }
}
