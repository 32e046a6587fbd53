// Stand-in for the Live2D Cubism SDK parts the samples use: model and drawables, bounds raycasting, the mask texture asset and the built-in async task handler.
using System.Collections.Generic;
using UnityEngine;

namespace Live2D.Cubism.Core
{
    public class CubismModel : MonoBehaviour
    {
        public CubismDrawable[] Drawables { get { return GetComponentsInChildren<CubismDrawable>(); } }
    }

    // A drawable mesh of the model; Bounds is its mesh's box in the drawable's local space.
    public class CubismDrawable : MonoBehaviour
    {
        public Bounds Bounds;

        public Bounds WorldBounds
        {
            get
            {
                Vector3 s = transform.lossyScale;
                return new Bounds(transform.TransformPoint(Bounds.center), new Vector3(Bounds.size.x * Mathf.Abs(s.x), Bounds.size.y * Mathf.Abs(s.y), Bounds.size.z * Mathf.Abs(s.z)));
            }
        }
    }
}

namespace Live2D.Cubism.Framework.Raycasting
{
    using Live2D.Cubism.Core;

    // Marks a drawable that raycasts can hit.
    [RequireComponent(typeof(CubismDrawable))]
    public class CubismRaycastable : MonoBehaviour
    {
    }

    public struct CubismRaycastHit
    {
        public CubismDrawable Drawable;
        public float Distance;
    }

    public class CubismRaycaster : MonoBehaviour
    {
        // Tests the ray against the bounds of each raycastable drawable of the model; fills at most result.Length hits, nearest first.
        public int Raycast(Ray ray, CubismRaycastHit[] result, float maximumDistance = float.PositiveInfinity)
        {
            var hits = new List<CubismRaycastHit>();
            foreach (CubismDrawable d in GetComponent<CubismModel>().Drawables)
            {
                float distance;
                if (d.GetComponent<CubismRaycastable>() != null && d.WorldBounds.IntersectRay(ray, out distance) && distance <= maximumDistance)
                {
                    hits.Add(new CubismRaycastHit { Drawable = d, Distance = distance });
                }
            }
            hits.Sort((a, b) => a.Distance.CompareTo(b.Distance));
            int count = Mathf.Min(hits.Count, result.Length);
            for (int i = 0; i < count; i++)
            {
                result[i] = hits[i];
            }
            return count;
        }
    }
}

namespace Live2D.Cubism.Framework.Tasking
{
    public static class CubismBuiltinAsyncTaskHandler
    {
        public static bool Activated { get; private set; }

        public static void Activate() { Activated = true; }

        public static void Deactivate() { Activated = false; }
    }
}

namespace Live2D.Cubism.Rendering.Masking
{
    // The texture asset the model's masks are drawn into; a texture wherever one is asked for.
    public class CubismMaskTexture : ScriptableObject
    {
        public int Size = 1024;
        RenderTexture m_Texture;

        public static implicit operator Texture(CubismMaskTexture value)
        {
            if (value == null)
            {
                return null;
            }
            if (value.m_Texture == null)
            {
                value.m_Texture = new RenderTexture(value.Size, value.Size, 0);
            }
            return value.m_Texture;
        }
    }
}
