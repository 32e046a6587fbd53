/*
 * Declares the records the resource updater works with: resource manifests listing files with size
 * and MD5, patch package lists tagged by version pair, a local record for extra resources, and the
 * texts of updater messages. The [Serializable] classes hold only public fields, so serializers
 * that work on public fields can fill them.
 */
using System;
using System.Collections.Generic;

namespace BELVOLOR {
    [Serializable]
    public class UpdateFileEntity {
        /// <summary>
        /// file type is see LoadFrom default 0(ASSET_BUNDLE:4,LOCAL_PATH:3,FILE_SYSTEM:2,PERSISTENT_DATA_PATH:1,STREAMING_ASSETS:0 )
        /// </summary>
        public int FileType;

        public string FileName;

        /// <summary>
        /// Kept as long, so values past int's range of about 2.1 billion fit.
        /// </summary>
        public long FileSize;

        public string MD5;
    }

    [Serializable]
    public class LocalExpansionResConfig {
        public long FileSize;

        public string FileName;

        public string MD5;

        /// <summary>
        /// IsDownloaded and IsUnziped record two separate steps, so a file can be marked downloaded
        /// while it is not yet unzipped.
        /// </summary>
        public bool IsDownloaded;

        public bool IsUnziped;
    }

    /// <summary>
    /// Top-level resource manifest: version strings plus the list of files. TotalFileCount and
    /// TotalFileSize are stored fields, not computed from Files, so they agree with the list only
    /// if whoever writes the manifest sets them together.
    /// </summary>
    [Serializable]
    public class UpdaterManifest {
        /// <summary>
        /// 版本类型1：强制更新（可强制更新，会下载相应版本更新）/2：非强制更新（仅保存下次启动时更新）/3：底层代码更新（不需要下载，开始直接提示用户是否跳转到平台最新版本下载界面）
        /// </summary>
        public int ResManifestType;

        /// <summary>
        /// Version is the resource version and AppVersion the app version it goes with. Both are
        /// plain strings, so no ordering between versions is defined here.
        /// </summary>
        public string Version;

        public string AppVersion;

        public int TotalFileCount;

        public long TotalFileSize;

        public List<UpdateFileEntity> Files;
    }

    [Serializable]
    public class PackageFileEntity {
        /// <summary>
        /// One patch package file, tagged with the two versions it spans and checked by size and
        /// MD5 like other files.
        /// </summary>
        public string FromVersion;

        public string ToVersion;

        public string FileName;

        public long FileSize;

        public string MD5;

        /// <summary>
        /// 总共要下载的文件数量
        /// </summary>
        public int FileCount;
    }

    /// <summary>
    /// Lists the patch packages together with the app, resource and base versions they belong to.
    /// </summary>
    [Serializable]
    public class PackageUpdaterManifest {
        public string AppVersion;

        public string ResVersion;

        public string BaseVersion;

        public List<PackageFileEntity> Files;
    }

    /// <summary>
    /// 热更新消息内容
    /// </summary>
    public class UPDATER_MSG {
        /// <summary>
        /// 热更新服务器App的版本号读取失败
        /// </summary>
        public const string ERROR_GET_SERVER_APPVERISON_FAILURE = "[ERROR-1-01] GET SERVER APP VERSION FAILURE.";

        /// <summary>
        /// 获取客户端App的版本失败
        /// </summary>
        public const string ERROR_GET_CLIENT_APPVERISON_FAILURE = "[ERROR-1-02] GET CLIENT APP VERSION FAILURE.";

        /// <summary>
        /// 服务器App的版本与客户端App的原生代码版本不同
        /// </summary>
        public const string ERROR_PROGRAM_VERSION_UNMATCH = "[ERROR-1-03] PROGRAM_VERSION UNMATCH.";

        /// <summary>
        /// 读取服务器配置参数失败
        /// </summary>
        public const string ERROR_GET_SERVER_RESVERSION_FAILURE = "[ERROR-2-01] GET SERVER RES VERSION FAILURE.";

        /// <summary>
        /// 单机版本读取配置文件失败，初始包丢失，或游戏被损坏（单机游戏启动一定会带一份配置文件）
        /// </summary>
        public const string ERROR_GET_CLIENT_RESVERISON_FAILURE = "[ERROR-2-02] GET CLIENT RES VERSION FAILURE.";

        /// <summary>
        /// 读取服务器的FILE_MANIFEST配置失败
        /// </summary>
        public const string ERROR_GET_SERVER_PACKAGEMANIFEST_FAILURE = "[ERROR-3-01] GET SERVER PACKAGEMANIFEST FAILURE.";

        /// <summary>
        /// 下载补丁包资源
        /// </summary>
        public const string MSG_DOWNLOAD_PACKAGE_RES = "Download Package Resource.";

        /// <summary>
        /// 下载补丁包资源失败
        /// </summary>
        public const string ERROR_DOWNLOAD_PACKAGE_RES_FAILURE = "[ERROR-3-02] DOWNLOAD PACKAGE RES FAILURE.";

        /// <summary>
        /// 下载资源配置失败，未能读取到资源的本地资源列表文件
        /// </summary>
        public const string ERROR_LOAD_LOCAL_MANIFEST_FAILURE = "[ERROR-4-01]: download local manifest failure.";

        /// <summary>
        /// 下载服务器资源配置失败
        /// </summary>
        public const string ERROR_LOAD_SERVER_MANIFEST_FAILURE = "[ERROR-4-02]: download server manifest failure.";

        /// <summary>
        /// 下载扩展资源文件失败
        /// </summary>
        public const string ERROR_DOWNLOAD_EXPENSION_RES_FAILURE = "[ERROR-4-03]: download expension res failure.";

        /// <summary>
        /// 下载资源失败
        /// </summary>
        public const string ERROR_DOWNLOADING_FAILURE = "[ERROR-4-01]: download failure.";

        /// <summary>
        /// MSG_DOWNLOADING and MSG_DOWNLOAD_PACKAGE_RES are plain status texts, while the error
        /// strings begin with a bracketed code in the form [ERROR-group-item].
        /// </summary>
        public const string MSG_DOWNLOADING = "downloading";
    }
}
