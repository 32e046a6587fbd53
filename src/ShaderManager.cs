/*
 * Warms up the shader variant collection loaded through ResourceManager, and switches every
 * material on an object's skinned meshes between an outline shader and a plain one, loading each
 * shader on first use. Reading renderer materials creates per-renderer material copies, so both
 * switches add to a counter. Once that counter is past 100 at the start of a call, it requests a
 * throttled unused-asset unload and resets.
 */
using UnityEngine;
using MMLib;
using BELVOLOR;

public class ShaderManager : MMSingleton<ShaderManager>
{
    public static readonly Color kShowOutlineColor = Color.black;
    public static readonly Color kHideOutlineColor = new Color(0f, 0f, 0f, 0);    

    protected ResourceItem m_ReourceItem;
    protected ShaderVariantCollection m_ShaderVariantCollection;

    protected int m_nInstantiatedCounter;
    protected const int MAX_INSTANTIATED_NUM = 100;

    public Shader m_OutlineShader;
    public Shader m_NoOutlineShader;

    /// <summary>
    /// Each call loads the collection through LoadResource, adding one cache reference held in
    /// m_ReourceItem. It stops when the item did not come from a bundle or is not a
    /// ShaderVariantCollection; otherwise every asset in that bundle is loaded before the variants
    /// are warmed.
    /// </summary>
    public void WarmUp()
    {
        m_ReourceItem = ResourceManager.Instance.LoadResource(typeof(ShaderVariantCollection), "Assets/Contents/Shaders/ShaderVariants.shadervariants");
        if (m_ReourceItem == null)
        {
            return;
        }

        if(m_ReourceItem.BundleItem == null || m_ReourceItem.BundleItem.Bundle == null)
        {
            return;
        }

        m_ShaderVariantCollection = m_ReourceItem.RawObj as ShaderVariantCollection;
        if(m_ShaderVariantCollection == null)
        {
            return;
        }

        m_ReourceItem.BundleItem.Bundle.LoadAllAssets();

        m_ShaderVariantCollection.WarmUp();
    }

    public void ShowOutline(GameObject obj)
    {
        // The check runs before this call's materials are counted. Example: at 98 with 5 materials
        // the counter reaches 103 without an unload; the next call sees 103, requests the unload
        // and resets to 0 even if ResourceManager's throttle skips it.
        CheckIfUnloadReseource();

        SkinnedMeshRenderer[] skinnedMeshRenderers = obj.transform.GetComponentsInChildren<SkinnedMeshRenderer>(true);
        int nLength = skinnedMeshRenderers.Length;
        if (m_OutlineShader == null)
        {
            // The Time-type reference this load takes stays with the cached shader.
            m_OutlineShader = ResourceManager.Instance.Load<Shader>("Assets/UNOShader/UNLIT/Shaders/Shader Library/UNOShaderUNLIT Color Diffuse Outline .shader");
        }
                
        for (int nIndex = 0; nIndex < nLength; ++nIndex)
        {
            SkinnedMeshRenderer skinnedMeshRenderer = skinnedMeshRenderers[nIndex];

            Material[] materials = skinnedMeshRenderer.materials;            
            int nMatsLength = materials == null ? 0 : materials.Length;

            m_nInstantiatedCounter += nMatsLength;

            for(int nMatIndex = 0; nMatIndex < nMatsLength; ++nMatIndex)
            {
                Material material = materials[nMatIndex];
                material.shader = m_OutlineShader;
            }            
        }               
    }

    /// <summary>
    /// Mirrors ShowOutline with the plain shader, counting materials the same way.
    /// </summary>
    public void HideOutline(GameObject obj)
    {
        CheckIfUnloadReseource();

        SkinnedMeshRenderer[] skinnedMeshRenderers = obj.transform.GetComponentsInChildren<SkinnedMeshRenderer>(true);
        int nLength = skinnedMeshRenderers.Length;
        if (m_NoOutlineShader == null)
        {
            m_NoOutlineShader = ResourceManager.Instance.Load<Shader>("Assets/UNOShader/UNLIT/Shaders/Shader Library/UNOShaderUNLIT Color Diffuse .shader");
        }

        for (int nIndex = 0; nIndex < nLength; ++nIndex)
        {
            SkinnedMeshRenderer skinnedMeshRenderer = skinnedMeshRenderers[nIndex];

            Material[] materials = skinnedMeshRenderer.materials;            
            int nMatsLength = materials == null ? 0 : materials.Length;

            m_nInstantiatedCounter += nMatsLength;

            for (int nMatIndex = 0; nMatIndex < nMatsLength; ++nMatIndex)
            {
                Material material = materials[nMatIndex];
                material.shader = m_NoOutlineShader;
            }                                 
        }
    }

    private void CheckIfUnloadReseource()
    {
        if (m_nInstantiatedCounter > MAX_INSTANTIATED_NUM)
        {
            ResourceManager.Instance.UnloadUnusedAssets();
            m_nInstantiatedCounter = 0;
            MMLogger.LogWarning("材质球实例化数量超标，执行内存清除");
        }
    }
}
