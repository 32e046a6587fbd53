/*
 * Loads key-to-text tables from JSON config files and returns the text for the current language,
 * optionally passed through string.Format. Each row carries a key with its Chinese and English
 * text. Rows go into one of two tables: a general one filled by InitLocalData, and a preset one
 * filled from a fixed path by Initialize. Lookup tries the general table first and falls back to
 * the key itself. Initialize also picks the language from PlayerPrefs or from the system language;
 * ChangeLanguage saves its choice, while SetLanguage does not.
 */
using UnityEngine;
using System.Collections.Generic;

namespace MMLib
{
    /// <summary>
    /// Row shape of the JSON files: one key with its Chinese and English text.
    /// </summary>
    [System.Serializable]
    public class LocalizationData
    {
        public string Key;
        public string Chinese;
        public string English;
    }

    public class LocalizationDataInfo
    {
        public string Key;
        public Dictionary<Language, string> DataDic = new Dictionary<Language, string>();

        /// <summary>
        /// Copies the row into a language-keyed dictionary; GetData throws KeyNotFoundException for
        /// any Language value other than these two.
        /// </summary>
        public LocalizationDataInfo(LocalizationData localData)
        {
            this.Key = localData.Key;

            DataDic.Clear();
            DataDic.Add(Language.Chinese, localData.Chinese);
            DataDic.Add(Language.English, localData.English);
        }

        public string GetData(Language lang)
        {
            return DataDic[lang];
        }
    }

    public class LocalizationHelper : MMSingleton<LocalizationHelper>
    {
        // 每个具体的文本
        private Dictionary<string, LocalizationDataInfo> _dataList = new Dictionary<string, LocalizationDataInfo>();

        private Dictionary<string, LocalizationDataInfo> _necessaryDataList = new Dictionary<string, LocalizationDataInfo>();

        private const Language _defaultLanguage = Language.English;

        private Language _curLanguage = Language.English;

        public Language CurLanguage
        {
            get { return _curLanguage; }
        }

        public void InitLocalData(List<string> pathList)
        {
            // Only the general table is cleared. Entries from all paths are merged, and the first
            // file that provides a key wins.
            _dataList.Clear();
            for (int i = 0; i < pathList.Count; ++i)
            {
                MMLogger.Log(pathList[i]);
                InitializeLocalizationData(pathList[i]);
            }
        }

        public void Initialize()
        {

            // The preset table is loaded before the saved language is read.
            InitPreText();

            LoadConfig();
        }

        private void InitPreText()
        {
            _necessaryDataList.Clear();
            InitializeNecessaryLocalizationData("Assets/Contents/Json/Local_PreText.txt");
        }

        public void Uninit()
        {
            // Sets the language to Chinese and empties only the general table; the preset table
            // stays loaded.
            _curLanguage = Language.Chinese;
            _dataList.Clear();
        }

        /// <summary>
        /// Example: a key present in both tables returns the general table's text. A key in neither
        /// is logged and returned unchanged, so missing text shows up as its key.
        /// </summary>
        private string GetLocalText(string key)
        {
            if (_dataList.ContainsKey(key))
            {
                return _dataList[key].GetData(_curLanguage);
            }
            else if (_necessaryDataList.ContainsKey(key))
            {
                return _necessaryDataList[key].GetData(_curLanguage);
            }
            else
            {
                Debug.Log("no such key :" + key);
                return key.ToString();
            }
        }

        public void SetLanguage(Language newLang)
        {
            _curLanguage = newLang;
        }

        public void ChangeLanguage(Language newLang)
        {
            // Saves only when the language actually changes.
            if (newLang != _curLanguage)
            {
                _curLanguage = newLang;

                SaveConfig();
            }
        }

        private void SaveConfig()
        {
            // Stored as the enum's int value, which LoadConfig casts back.
            PlayerPrefs.SetInt("GameLanguage", (int)_curLanguage);
        }

        private void LoadConfig()
        {
            if (PlayerPrefs.HasKey("GameLanguage"))
            {
                _curLanguage = (Language)PlayerPrefs.GetInt("GameLanguage");
            }
            else
            {
                // With no saved choice, the three Chinese system languages map to Chinese and
                // every other language to English.
                if (Application.systemLanguage == SystemLanguage.Chinese || Application.systemLanguage == SystemLanguage.ChineseSimplified || Application.systemLanguage == SystemLanguage.ChineseTraditional)
                {
                    _curLanguage = Language.Chinese;
                }
                else if (Application.systemLanguage == SystemLanguage.English)
                {
                    _curLanguage = Language.English;
                }
                else
                {
                    _curLanguage = Language.English;
                }
            }
        }

        // 格式化字符串 依次为 第0、1、。。。参数
        public static string FormatString(string formatTag)
        {
            return MMSingleton<LocalizationHelper>.Instance.GetLocalText(formatTag);
        }

        /// <summary>
        /// The looked-up text is used as the format string, so "{0}" in it is replaced by arg0.
        /// Placeholders beyond the given arguments make string.Format throw FormatException.
        /// </summary>
        public static string FormatString(string formatTag, object arg0)
        {
            return string.Format(MMSingleton<LocalizationHelper>.Instance.GetLocalText(formatTag), arg0);
        }

        public static string FormatString(string formatTag, object arg0, object arg1)
        {
            return string.Format(MMSingleton<LocalizationHelper>.Instance.GetLocalText(formatTag), arg0, arg1);
        }

        public static string FormatString(string formatTag, object arg0, object arg1, object arg2)
        {
            return string.Format(MMSingleton<LocalizationHelper>.Instance.GetLocalText(formatTag), arg0, arg1, arg2);
        }

        public static string FormatString(string formatTag, params object[] args)
        {
            return string.Format(MMSingleton<LocalizationHelper>.Instance.GetLocalText(formatTag), args);
        }

        private void InitializeLocalizationData(string path)
        {
            // Reads the file as a TextAsset and parses its text as a JSON array of rows.
            TextAsset localData = MMSingleton<ResourceManager>.Instance.LoadConfig(path);
            List<LocalizationData> infoList = JsonHelper.LocalJsonToClasses<LocalizationData>(localData.text);
            for (int i = 0; i < infoList.Count; ++i)
            {
                LocalizationDataInfo dataInfo = new LocalizationDataInfo(infoList[i]);

                // For duplicate keys the first row is kept and later ones are ignored.
                if (!_dataList.ContainsKey(dataInfo.Key))
                {
                    _dataList.Add(dataInfo.Key, dataInfo);
                }
            }
        }

        private void InitializeNecessaryLocalizationData(string path)
        {
            TextAsset localData = MMSingleton<ResourceManager>.Instance.LoadConfig(path);
            List<LocalizationData> infoList = JsonHelper.LocalJsonToClasses<LocalizationData>(localData.text);
            for (int i = 0; i < infoList.Count; ++i)
            {
                LocalizationDataInfo dataInfo = new LocalizationDataInfo(infoList[i]);

                // Same first-wins rule as the general table.
                if (!_necessaryDataList.ContainsKey(dataInfo.Key))
                {
                    _necessaryDataList.Add(dataInfo.Key, dataInfo);
                }
            }
        }
    }
}
