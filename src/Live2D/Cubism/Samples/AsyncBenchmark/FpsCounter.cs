using UnityEngine;
using UnityEngine.UI;

namespace Live2D.Cubism.Samples.AsyncBenchmark
{
    /// <summary>
    /// Simple sample script that counts FPS.
    /// </summary>
    public sealed class FpsCounter : MonoBehaviour
    {
        #region Unity Event Handling

        [SerializeField]
        public Text FpsUi;

        private float DeltaTime { get; set; }

        /// <summary>
        /// Called on every frame.
        /// </summary>
        private void Update()
        {
            // This is an exponential moving average with weight 0.1. For example, an average of
            // 0.02 and a 0.03 frame give 0.021.
            DeltaTime += ((Time.deltaTime) - DeltaTime) * 0.1f;

            var fps = 1f / (DeltaTime);

            // The "0." format shows whole frames per second only.
            FpsUi.text = string.Format("({0:0.} fps)", fps);
        }

        #endregion
    }
}
