/*
 * Describes one loadable asset together with its load state, reference count and expiry settings.
 * Load fetches the asset synchronously and AsyncLoad does the same as a coroutine; both choose
 * among the Resources folder, an asset bundle or LoadAssetAtPath. Each ends in OnLoaded, which
 * stores RawObj, marks the item Loaded and raises OnResLoadEvent. Unload clears the asset and, in
 * bundle mode, hands the item to AssetBundleManager. The static LoadFromAssetBundle switch is
 * shared by every item.
 */
using System;
using System.Collections;
using System.IO;
using UnityEngine;

/// <summary>
/// 资源项
/// </summary>
public class ResourceItem
{
	// 是否强制使用Assetbundle打包的资源文件
	public static bool LoadFromAssetBundle = false;
	public string FileName;
	
	
	/// <summary>
	/// 资源路径，地址路径，可能为 assetbundle 路径
	/// 如果从 Resources 加载的，Path 为不带后缀和不带 Resources 路径节点
	/// </summary>
	public string Path;
	/// <summary>
	/// 资源文件，GameObject 或 AssetBundle
	/// </summary>
	public UnityEngine.Object RawObj;
	/// <summary>
	/// 加载成功的回调
	/// </summary>
	public ResLoadCallback OnResLoadEvent;
	/// <summary>
	/// 资源类型
	/// </summary>
	public Type RawType;
	/// <summary>
	/// 资源状态
	/// </summary>
	protected EResourceStatus m_eResourceStatus;
	/// <summary>
	/// 引用计数
	/// </summary>
	public int ReferenceCount;
	/// <summary>
	/// 强制直接从 Resources 目录加载
	/// </summary>
	public bool ForceLoadFromDist;
    /// <summary>
    /// 资源卸载类型，需要自动卸载 或 长久保存
    /// </summary>
    public EUnloadResType UnloadResType;
	/// <summary>
	/// 上次使用的时间
	/// </summary>
	public float LastUseTime;
	/// <summary>
	/// 过期时间间隔
	/// </summary>
	public float ExpireTime;
	/// <summary>
	/// 依赖的assetbundle资源
	/// </summary>
	public AssetBundleItem BundleItem;

	public void Load()
	{
		UnityEngine.Object rawObj = null;
		// 强制直接从 Resources 目录加载
		if (ForceLoadFromDist)
		{
			// Only the file name is kept, so "UI/Hero.prefab" is requested as "Hero".
			FileName = System.IO.Path.GetFileNameWithoutExtension(Path);
			rawObj = Resources.Load(FileName, RawType);
		}
		else if (LoadFromAssetBundle) //editor模拟器模拟，避免常读写文件
		{
			BundleItem = MMLib.MMSingleton<AssetBundleManager>.Instance.LoadAssetBundle(Path);

			if (BundleItem != null)
			{
				// A streamed scene bundle holds scenes rather than loadable assets, so it is
				// skipped; in that case, or when Bundle is null, rawObj stays null.
				if (BundleItem.Bundle != null && !BundleItem.Bundle.isStreamedSceneAssetBundle)
				{
					rawObj = BundleItem.Bundle.LoadAsset(Path, RawType);
				}
			}
			else
			{
				// When no bundle exists for this path, loading falls back to the Resources folder
				// by file name.
				FileName = System.IO.Path.GetFileNameWithoutExtension(Path);
				rawObj = Resources.Load(FileName, RawType);
			}
		}
		else
		{
			rawObj = LoadAssetAtPath(Path, RawType);
		}
		if (rawObj == null)
		{
			MMLib.MMLogger.LogError("资源加载失败，当前路径资源不存在: " + Path);
		}
		OnLoaded(rawObj);
	}

	public IEnumerator AsyncLoad()
	{
		// This method must be run as a coroutine; the first yield delays all work by one frame.
		yield return null;

		UnityEngine.Object srcObj = null;
		// 强制直接从 Resources 目录加载
		if (ForceLoadFromDist)
		{
			FileName = System.IO.Path.GetFileNameWithoutExtension(Path);

			ResourceRequest request = Resources.LoadAsync(FileName, RawType);
			// Yielding the request suspends until the load finishes, so isDone is normally true
			// afterwards.
			yield return request;

			if (request.isDone)
			{
				srcObj = request.asset;
			}
		}
		else if (LoadFromAssetBundle)//editor模拟器模拟，避免常读写文件
		{
			AssetBundleItem item = MMLib.MMSingleton<AssetBundleManager>.Instance.LoadAssetBundle(Path);
			yield return null;

			if (item != null)
			{
				if (item.Bundle == null)
				{
					MMLib.MMLogger.LogError("assetbundle不存在: " + Path);
				}
                else if (!item.Bundle.isStreamedSceneAssetBundle)
				{
					AssetBundleRequest request = item.Bundle.LoadAssetAsync(Path, RawType);
					yield return request;

					if (request == null)
					{
						MMLib.MMLogger.LogError("AssetBundleRequest居然为空: " + Path);
					}
					else if (request.isDone)
					{
						srcObj = request.asset;
					}
				}
			}
			else
			{
				FileName = System.IO.Path.GetFileNameWithoutExtension(Path);

				ResourceRequest request = Resources.LoadAsync(FileName, RawType);
				yield return request;

				if (request == null)
				{
					MMLib.MMLogger.LogError("ResourceRequest居然为空: " + Path);
				}
				else if (request.isDone)
				{
					srcObj = request.asset;
				}

			}
		}
		else
		{
			srcObj = LoadAssetAtPath(Path, RawType);
			// Waits 0.1 seconds after the direct fetch, so completion still arrives after the call
			// has returned.
			yield return new WaitForSeconds(0.1f);
		}

		OnLoaded(srcObj);
	}

	protected void OnLoaded(UnityEngine.Object srcObj)
	{
		// Reached on success and failure alike. Listeners get this item with a null second
		// argument and must check RawObj.
		RawObj = srcObj;
		m_eResourceStatus = EResourceStatus.Loaded;
		if (OnResLoadEvent != null)
		{
			OnResLoadEvent(this, null);
		}
	}

	public void Unload()
	{
		RawObj = null;
		// Returns the item to Waiting but leaves ReferenceCount untouched; in bundle mode
		// AssetBundleManager receives the whole item.
		m_eResourceStatus = EResourceStatus.Waiting;
		if (LoadFromAssetBundle)
		{
			MMLib.MMSingleton<AssetBundleManager>.Instance.Unload(this);
		}
	}

    public UnityEngine.Object LoadAssetAtPath(string strPath, Type type)
    {
        return null;
    }
}
