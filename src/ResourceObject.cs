/*
 * Links one cloned GameObject to its prefab path and ResourceItem. Unload releases the item
 * reference and destroys the clone, while Reset only clears the fields.
 */
using UnityEngine;

public class ResourceObject
{
	public string Path { get; set; }

	public GameObject CloneObject { get; set; }

	public ResourceItem ResItem { get; set; }

	public bool IsPooled;

	public float LastUseTime;

	public void Unload()
	{
		if (ResItem != null)
		{
			MMLib.MMSingleton<ResourceManager>.Instance.ReleaseResource(ResItem);
		}
		Object.Destroy(CloneObject);

		CloneObject = null;
		ResItem = null;
		IsPooled = false;
		Path = null;
	}

	public void Reset()
	{
		Path = string.Empty;
		CloneObject = null;
		ResItem = null;
		IsPooled = false;
	}
}
