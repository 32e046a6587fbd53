using System;
using UnityEngine;
using ICSharpCode.SharpZipLib.Zip;
namespace BELVOLOR
{
    /// <summary>
    /// This file is for get runtime config of server and client.
    /// </summary>
    [Serializable]
    public class GameSettings
    {
        //probabliy server ip address
        public string URL_Resource;
        public string URL_LoginServer;
        //loginserver port
        public int URL_LoginServer_Port;
        //verify server ip address, replaces the fixed one in NetworkManager when set
        public string URL_VerifyServer;

        static GameSettings ms_Instance;

        /// <summary>
        /// Loads GameSettings.txt on first use and caches the result. An empty file is only logged,
        /// and parsing still goes ahead.
        /// </summary>
        public static GameSettings GetInstance()
        {
            if (ms_Instance == null)
            {
                string content = MMLib.MMSingleton<ResourceManager>.Instance.LoadTextWWWSync("GameSettings.txt");
                if (string.IsNullOrEmpty(content))
                {
                    MMLib.MMLogger.LogError("本地配置获取失败");
                }
                // JSON keys must match the field names URL_Resource, URL_LoginServer and
                // URL_LoginServer_Port; URL_VerifyServer may be left out.
                ms_Instance = LitJson.JsonMapper.ToObject<GameSettings>(content);
            }
            return ms_Instance;
        }
    }

    [Serializable]
    public class AppSetting
    {
        public string AppVersion;
    }

    /// <summary>
    /// App更新方式
    /// </summary>
    public class BaseUpdater
    {

    }
}
