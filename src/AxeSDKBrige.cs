/*
 * Exposes the game's platform SDK actions (login, payment, role events and more) as static calls
 * that are forwarded by name to methods on the running Android activity. Each action logs, packs
 * zero or one string into an argument array and hands it to innerCall. The two queries fetch the
 * activity themselves because they need a return value. On any platform other than Android nothing
 * is sent, and the queries return their defaults.
 */
using UnityEngine;
using System.Collections;
using LitJson;  
using MMLib;

public class AXESDKBrige : MonoBehaviour
{
	/// <summary>
	/// Looks up UnityPlayer.currentActivity again on every call and invokes the Java method named
	/// strFunction with inParams, discarding any result. The using blocks release both JNI
	/// references once the call returns. Off Android this returns without doing anything.
	/// </summary>
	static void innerCall(string strFunction, object[] inParams ) 
	{
		if (Application.platform == RuntimePlatform.Android) 
		{
			// UnityPlayer's static currentActivity field holds the activity the SDK methods are
			// called on.
			using ( AndroidJavaClass jcPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer") )
			{
				using( AndroidJavaObject joActivity = jcPlayer.GetStatic<AndroidJavaObject>("currentActivity") )
				{
					joActivity.Call(strFunction, inParams);
				}
			}
		}
	}

	// 登录
	public static void Login()
	{
		MMLogger.Log("Start to Login");
		// An empty ArrayList becomes an empty object[], so the Java method is called with no
		// arguments.
		ArrayList inParams = new ArrayList();
		// 调用SDK的函数
		innerCall("Login", inParams.ToArray());
	}

	// 退出登陆
	public static void Logout()
	{
		MMLogger.Log("Logout");
		ArrayList inParams = new ArrayList();
		// 调用SDK的函数
		innerCall("Logout", inParams.ToArray());
	}
	
	
   // 用户中心
   public static void UserCenter()
   {
	    MMLogger.Log("UserCenter");
	    ArrayList inParams = new ArrayList();
	    innerCall("UserCenter", inParams.ToArray());
   }
	
	// 切换账号
	public static void SwitchAccount()
	{
		MMLogger.Log("SwitchAccount");
		ArrayList inParams = new ArrayList();
		innerCall("SwitchAccount", inParams.ToArray());
	}
	
	// 退出应用
	public static void ExitApp()
	{
		MMLogger.Log("ExitApp");
		ArrayList inParams = new ArrayList();
		innerCall("ExitApp", inParams.ToArray());
	}
	
	// 支付
	public static void Pay(string strParams)
	{
       // strParams is passed on unchanged as the single Java argument; nothing on this side parses
       // or checks it.
       MMLogger.Log("Start to Pay");
		ArrayList inParams = new ArrayList();
		// 配置参数
		inParams.Add(strParams);
		// 调用SDK的函数
		innerCall("Pay", inParams.ToArray());
	}
	
	// 实名制相关
	public static void RealName()
	{
		MMLogger.Log("RealName");
		ArrayList inParams = new ArrayList();
		innerCall("RealName", inParams.ToArray());
	}
	
   // 是否支持退出
   public static bool IsSupportExit()
   {
	    // Stays false off Android, so callers there are told exit is not supported without asking
	    // the SDK.
	    bool bSupport = false;
	    if (Application.platform == RuntimePlatform.Android)
	    {
		    using (AndroidJavaClass player = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
		    {
			    using (AndroidJavaObject instance = player.GetStatic<AndroidJavaObject>("currentActivity"))
			    {
				    // Call<bool> expects the Java method to return a boolean.
				    bSupport = instance.Call<bool>("IsSupportExit");
			    }
		    }
	    } 
		return bSupport;
   }
	
   // 获取渠道ID
   public static string GetChannel()
   {
	    // "0" is what callers get on non-Android platforms, where the SDK is never asked.
	    string strChannel = "0";
	    if (Application.platform == RuntimePlatform.Android)
	    {
		    using (AndroidJavaClass player = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
		    {
			    using (AndroidJavaObject instance = player.GetStatic<AndroidJavaObject>("currentActivity"))
			    {
				    // Whatever string the Java method returns replaces the default, so it can
				    // differ from "0" only on Android.
				    strChannel = instance.Call<string>("GetChannelID");
			    }
		    }
	    }
	    return strChannel;
   }
	
    // 进入游戏
	public static void EnterGame(string strParams)
	{
		MMLogger.Log("EnterGame");
		ArrayList inParams = new ArrayList();
		// Same shape as Pay: the one string is the sole argument, forwarded as given.
		inParams.Add(strParams);
		innerCall("EnterGame", inParams.ToArray());
	}
	
   // 创角色
   public static void CreateRole(string strParams)
   {
	    MMLogger.Log("CreateRole");
	    ArrayList inParams = new ArrayList();
	    inParams.Add(strParams);
	    innerCall("CreateRole", inParams.ToArray());
   }
	
   // 角色升级
   public static void UpgradeRole(string strParams)
   {
	    MMLogger.Log("UpgradeRole");
	    ArrayList inParams = new ArrayList();
	    inParams.Add(strParams);
	    innerCall("UpgradeRole", inParams.ToArray());
   }
	
   // 退出角色
   public static void ExitRole(string strParams)
   {
	    MMLogger.Log("ExitRole");
	    ArrayList inParams = new ArrayList();
	    inParams.Add(strParams);
	    innerCall("ExitRole", inParams.ToArray());
   }
}
