/*
 * Draws a Unity demo screen that sends sample analytics events through DHSDKHelper. Each OnGUI
 * pass lays out a title and a column of buttons. One button loads another scene asynchronously.
 * Every other button builds a string dictionary with the fluent DHSDKHelper.DHParam builder and
 * passes it to DHSDKHelper.track under an event name. Nothing is carried between clicks: each
 * click builds and sends its own dictionary within that GUI pass.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using Debug = UnityEngine.Debug;

public class DHLog : MonoBehaviour {

    static List<NoticeMsg> showMsgList = new List<NoticeMsg>();

    /// <summary>
    /// Pairs a message string with a begin time; nothing in the shown code creates one.
    /// </summary>
    public class NoticeMsg
    {
        public string msg { get; set; }
        public DateTime beginTime { get; set; }
    }

    public bool isAppStore;

    private static string uid = string.Empty;
    private static string uname = string.Empty;

    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
        if (Input.GetKey(KeyCode.Escape))
        {
        }
    }

    void OnGUI()
    {
        // These sizes go on the shared GUI.skin, so they also apply to any later GUI drawing that
        // uses that skin. They are reset on every OnGUI call.
        GUI.skin.label.fontSize = 50;
        GUI.skin.button.fontSize = 40;
        
        // The screen is split into nine equal rows, and each control sits b pixels down its row.
        // For a 1080-pixel screen, h is 120 and height is 110, so row i starts at y = i*120+10.
        // The rows used run from 0 to 7.
        int h = Screen.height / 9;
        int b = 10;
        int height = h - b;

        GUI.Label(new Rect(50, b, Screen.width - 100, height), "DHLogDemo");
        if (GUI.Button(new Rect(50, h + b, Screen.width - 100, height), "Back"))
        {
            UnityEngine.AsyncOperation async_obj = UnityEngine.SceneManagement.SceneManager.LoadSceneAsync("DHUnionSDKUnityDemo");
            // With activation allowed, Unity switches to the loaded scene as soon as loading
            // finishes.
            async_obj.allowSceneActivation = true;
        }

        if (GUI.Button(new Rect(50, h*2 + b, Screen.width - 100, height), "appstart log"))
        {
            // Each put call returns the builder, so calls chain, and toDictionary ends the chain
            // with the collected key/value strings.
            Dictionary<string, string> paramsJson = DHSDKHelper.DHParam.Builder().put("start_type", "1").toDictionary();
            DHSDKHelper.track("appstart", paramsJson);
        }
        if (GUI.Button(new Rect(50, h*3 + b, Screen.width - 100, height), "login log"))
        {
            // All values here are fixed sample strings, so every click sends the same login
            // record.
            Dictionary<string, string> paramsJson = DHSDKHelper.DHParam.Builder()
                .put("zid", "1")
                .put("server_id", "1")
                .put("role_id", "7812312")
                .put("user_id", "7812312")
                .put("role_level", "10")
                .put("vip_level", "0")
                .put("last_logintime", "2018-01-01 11:22:13")
                .put("online_durt_tt", "12312")
                .put("role_name", "56C06LuN")
                .put("gmoney", "210")
                .put("role_sex", "1")
                .toDictionary();
            DHSDKHelper.track("login", paramsJson);
        }
        if (GUI.Button(new Rect(50, h*4 + b, Screen.width - 100, height), "pay log"))
        {
            // Only pay_channel is read at click time, from DHSDKHelper.query; the rest are
            // constants, and activity_id is sent as an empty string.
            Dictionary<string, string> paramsJson = DHSDKHelper.DHParam.Builder()
                .put("pay_channel", DHSDKHelper.query("login_channelId"))
                .put("pay_time", "2018-01-01 12:22:13")
                .put("order_id", "112233445566")
                .put("pay_type", "1")
                .put("pay_amount", "30")
                .put("currency_unit", "1")
                .put("currency_type", "CNY")
                .put("zid", "1")
                .put("server_id", "1")
                .put("role_id", "7812312")
                .put("user_id", "7812312")
                .put("item_id", "B001")
                .put("pay_gmoney", "120")
                .put("free_gmoney", "60")
                .put("role_level", "6")
                .put("vip_level", "0")
                .put("pay_cnt_all", "1")
                .put("activity_id", string.Empty)
                .toDictionary();
            DHSDKHelper.track("pay", paramsJson);
        }
        if (GUI.Button(new Rect(50, h*5 + b, Screen.width - 100, height), "ups log"))
        {
            Dictionary<string, string> paramsJson = DHSDKHelper.DHParam.Builder()
                .put("fps", "30")
                .put("zid", "102")
                .put("server_id", "1")
                .put("role_id", "6")
                .put("user_id", "0")
                .put("scene", "123")
                .put("scene_id", "321")
                .put("server_ip", "192.168.112.11")
                .put("server_port", "6678")
                .put("avg_ping", "200")
                .put("min_ping", "150")
                .put("max_ping", "300")
                .put("server_respond_avg", "250")
                .put("server_respond_max", "300")
                .put("server_respond_min", "200")
                .put("netspeed_state", "1")
                .put("netspeed_ip", "203.0.113.1")
                .put("netspeed_type", "1")
                .toDictionary();
            // This uses the same first seven keys as the fps event below, followed by ping and
            // server-response figures.
            DHSDKHelper.track("ups_delay", paramsJson);
        }
        if (GUI.Button(new Rect(50, h*6 + b, Screen.width - 100, height), "fps log"))
        {
            Dictionary<string, string> paramsJson = DHSDKHelper.DHParam.Builder()
                .put("fps", "30")
                .put("zid", "102")
                .put("server_id", "1")
                .put("role_id", "6")
                .put("user_id", "0")
                .put("scene", "123")
                .put("scene_id", "321")
                .put("under30_cnt", "10")
                .put("under30_fps_avg", "10")
                .put("under30_fps_max", "10")
                .put("under30_fps_min", "10")
                .toDictionary();
            // This is sent under the event name ups_fps, not the button label.
            DHSDKHelper.track("ups_fps", paramsJson);
        }
        if (GUI.Button(new Rect(50, h*7+b, Screen.width - 100, height), "logout log"))
        {
            Dictionary<string, string> paramsJson = DHSDKHelper.DHParam.Builder()
                .put("zid", "1")
                .put("server_id", "1")
                .put("role_id", "7812312")
                .put("user_id", "7812312")
                .put("role_level", "10")
                .put("vip_level", "0")
                .put("online_durt", "122")
                .put("role_name", "56C06LuN")
                .toDictionary();
            // The logout record repeats the login identity fields and adds online_durt.
            DHSDKHelper.track("logout", paramsJson);
        }
    }
}
