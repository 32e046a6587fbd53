using Live2D.Cubism.Rendering.Masking;
using UnityEngine;

namespace Live2D.Cubism.Samples.Masking
{
    /// <summary>
    /// <see cref="Renderer"/> that can be used to visualize <see cref="CubismMaskTexture"/>s.
    /// </summary>
    [ExecuteInEditMode]
    [RequireComponent(typeof(Renderer))]
    public class MaskTexturePreview : MonoBehaviour
    {
        #region Unity Event Handling

        /// <summary>
        /// Mask texture to visualize.
        /// </summary>
        public CubismMaskTexture MaskTexture;

        /// <summary>
        /// Called by Unity. Assigns the mask texture to the renderer's material.
        /// </summary>
        private void Start()
        {
            // Outside play mode in the editor, .material would clone the material. In that case
            // sharedMaterial is used, and the texture is set on the shared asset itself.
            var material = Application.isEditor && !Application.isPlaying
                ? GetComponent<Renderer>().sharedMaterial
                : GetComponent<Renderer>().material;

            material.mainTexture = MaskTexture;
        }

        #endregion
    }
}
