using Live2D.Cubism.Core;
using Live2D.Cubism.Framework.Raycasting;
using UnityEngine;
using UnityEngine.UI;

namespace Live2D.Cubism.Samples.Raycasting
{
    /// <summary>
    /// Simple sample script that performs raycasting and prints the results to a debug overlay.
    /// </summary>
    public sealed class RaycastHitDisplay : MonoBehaviour
    {
        #region Unity Event Handling

        /// <summary>
        /// Local <see cref="CubismRaycaster "/>.
        /// </summary>
        private CubismRaycaster Raycaster { get; set; }

        /// <summary>
        /// Raycast results.
        /// </summary>
        private CubismRaycastHit[] Results { get; set; }

        [SerializeField]
        public CubismModel Model;

        [SerializeField]
        public Text ResultsText;

        /// <summary>
        /// Called by Unity.
        /// </summary>
        private void Start()
        {
            // Model must carry a CubismRaycaster. Start runs before any Update, so the raycaster
            // is set before the first click.
            Raycaster = Model.GetComponent<CubismRaycaster>();

            // The buffer is allocated once and reused on every click. Only the first hitCount
            // entries are read.
            Results = new CubismRaycastHit[4];
        }

        /// <summary>
        /// Called by Unity.
        /// </summary>
        private void Update()
        {
            // Perform raycast on click.
            if (Input.GetMouseButtonDown(0))
            {
                DoRaycast();
            }
        }

        #endregion

        /// <summary>
        /// Performs the raycast.
        /// </summary>
        private void DoRaycast()
        {
            // Camera.main is the first enabled camera tagged MainCamera, so the scene needs one.
            var ray = Camera.main.ScreenPointToRay(Input.mousePosition);
            // An infinite maximum distance means hits are not limited by depth.
            var hitCount = Raycaster.Raycast(ray, Results, float.PositiveInfinity);

            if (hitCount == 0)
            {
                ResultsText.text = "0";
                return;
            }

            // The text is rebuilt on each click. The first line is the hit count, then one
            // drawable name per line.
            ResultsText.text = hitCount + "\n";

            for (var i = 0; i < hitCount; ++i)
            {
                ResultsText.text += Results[i].Drawable.name + "\n";
            }
        }
    }
}
