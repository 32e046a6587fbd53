// Stand-in for the analytics SDKs TapDB, TalkingDataGA and DHSDKHelper (with its DHParam builder): each event is printed with its arguments.
using System;
using System.Collections.Generic;
using System.Linq;

public static class TapDB
{
    public static void onStart(string appId, string channel, string version, bool requestIDFA)
    {
        Console.WriteLine("[TapDB] onStart appId=" + appId + " channel=" + channel + " version=" + version + " requestIDFA=" + requestIDFA);
    }

    public static void onStop() { Console.WriteLine("[TapDB] onStop"); }

    public static void onResume() { Console.WriteLine("[TapDB] onResume"); }
}

public static class TalkingDataGA
{
    public static void OnStart(string appId, string channelId)
    {
        Console.WriteLine("[TalkingDataGA] OnStart appId=" + appId + " channelId=" + channelId);
    }
}

public static class DHSDKHelper
{
    public class DHParam
    {
        readonly Dictionary<string, string> m_Values = new Dictionary<string, string>();

        public static DHParam Builder() { return new DHParam(); }

        public DHParam put(string key, string value)
        {
            m_Values[key] = value;
            return this;
        }

        public Dictionary<string, string> toDictionary() { return new Dictionary<string, string>(m_Values); }
    }

    public static void track(string eventName, Dictionary<string, string> param)
    {
        Console.WriteLine("[DHSDK] track " + eventName + " {" + string.Join(", ", param.Select(kv => kv.Key + "=" + kv.Value)) + "}");
    }

    // No SDK answers here, so every key is unset: an empty value.
    public static string query(string key)
    {
        Console.WriteLine("[DHSDK] query " + key);
        return string.Empty;
    }
}
