/*
 * Serializable bundle configuration: entries mapping each asset path to its bundle name and the
 * bundles it depends on.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class ABConfig
{
    public List<ABConfigEntity> ABConfigList = new List<ABConfigEntity>();
}

[Serializable]
public class ABConfigEntity
{
    public string strAssetPath;
    public string strBundleName;
    public List<string> BundleDepList = new List<string>();
}
