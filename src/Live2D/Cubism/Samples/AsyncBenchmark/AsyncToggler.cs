using Live2D.Cubism.Framework.Tasking;
using UnityEngine;

namespace Live2D.Cubism.Samples.AsyncBenchmark
{
    /// <summary>
    /// Simple sample script that toggles the usage of Unity <see cref="Coroutine"/>-based async tasks during runtime.
    /// </summary>
    public sealed class AsyncToggler : MonoBehaviour
    {
        #region Unity Event Handling
        
        /// <summary>
        /// Specifying whether or not to enable or disable async task handling.
        /// </summary>
        public bool EnableAsync = true;

        /// <summary>
        /// Specifies whether or not the last script execution had <see cref="EnableAsync"/> set.
        /// </summary>
        private bool LastEnableSync { get; set; }

        /// <summary>
        /// Called on every frame.
        /// </summary>
        private void Update()
        {
            // LastEnableSync starts false, so the handler is activated on the first frame when
            // EnableAsync is true. After that, it is touched only on a change.
            if (EnableAsync == LastEnableSync)
            {
                return;    
            }

            if (EnableAsync)
            {
                CubismBuiltinAsyncTaskHandler.Activate();
            }
            else
            {
                CubismBuiltinAsyncTaskHandler.Deactivate();
            }

            LastEnableSync = EnableAsync;
        }

        /// <summary>
        /// Called on destruction.
        /// </summary>
        private void OnDestroy()
        {
            // Forcing false and running Update once deactivates the handler if this script
            // activated it. If it was already off, nothing happens.
            EnableAsync = false; 
            
            Update();
        }

        #endregion
    }
}
