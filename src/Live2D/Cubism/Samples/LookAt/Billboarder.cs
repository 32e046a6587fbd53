/*
 * Turns this object toward a camera every frame, using the camera's up vector as its up.
 */
using UnityEngine;

namespace Live2D.Cubism.Samples.LookAt
{
    public class Billboarder : MonoBehaviour
    {
        #region Unity Event Handling

        [SerializeField]
        public Camera CameraToFace;

        /// <summary>
        /// Called on every frame.
        /// </summary>
        private void Update()
        {
            // An orthographic view looks along its forward axis, so the object faces opposite that
            // axis; a perspective view uses the camera's position.
            if (CameraToFace.orthographic)
            {
                this.transform.LookAt(this.transform.position - CameraToFace.transform.forward, CameraToFace.transform.up);
            }
            else
            {
                this.transform.LookAt(CameraToFace.transform.position, CameraToFace.transform.up);
            }
        }

        #endregion
    }
}
