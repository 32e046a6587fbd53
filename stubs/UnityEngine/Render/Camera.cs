// Stand-in for Unity's UnityEngine.Camera (main, projection values, ScreenPointToRay) and Canvas: nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        static readonly List<Camera> s_Cameras = new List<Camera>();
        public bool orthographic;
        public float orthographicSize = 5f;
        public float fieldOfView = 60f;
        public float nearClipPlane = 0.3f;

        public Camera() { lock (s_Cameras) s_Cameras.Add(this); }

        /// <summary>
        /// Read-only here; Unity's Camera.aspect can also be assigned, and ResetAspect returns it
        /// to the screen ratio.
        /// </summary>
        public float aspect { get { return Screen.width / (float)Screen.height; } }

        public static Camera main
        {
            get
            {
                lock (s_Cameras)
                {
                    s_Cameras.RemoveAll(c => c == null);
                    return s_Cameras.Find(c => c.isActiveAndEnabled && c.gameObject.tag == "MainCamera");
                }
            }
        }

        // Screen position (pixels, bottom-left origin) to a world ray through the near plane.
        public Ray ScreenPointToRay(Vector3 pos)
        {
            float nx = pos.x / Screen.width * 2f - 1f, ny = pos.y / Screen.height * 2f - 1f;
            Transform t = transform;
            if (orthographic)
            {
                Vector3 local = new Vector3(nx * orthographicSize * aspect, ny * orthographicSize, nearClipPlane);
                return new Ray(t.position + t.rotation * local, t.rotation * Vector3.forward);
            }
            float tan = (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            Vector3 dir = new Vector3(nx * tan * aspect, ny * tan, 1f);
            return new Ray(t.position + t.rotation * (dir * nearClipPlane), t.rotation * dir);
        }
    }

    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    public class Canvas : Behaviour
    {
        public RenderMode renderMode;
        public Camera worldCamera;
        public int sortingOrder;
    }
}
