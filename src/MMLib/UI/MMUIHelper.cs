/*
 * Static helpers for UI code. They build Hashtables from key/value argument lists, turn colors
 * into hex strings and concatenate values into text. They also set layers recursively and search
 * child transforms by name across a hierarchy. The rest attach or destroy children and format
 * large numbers and second counts as display text.
 */
using System.Collections;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace MMLib.UI
{
    public class MMUIHelper
    {

        /// <summary>
        /// creates a new Hashtable with all the passed in arguments automatically added
        /// </summary>
        public static Hashtable Hash(params object[] args)
        {
            // Example: Hash("a", 1, "b", 2) yields a → 1 and b → 2. An odd number of arguments
            // logs an error and returns null, and a repeated key makes Hashtable.Add throw
            // ArgumentException.
            Hashtable hashTable = new Hashtable(args.Length / 2);
            if (args.Length % 2 != 0)
            {
                Debug.LogError("Error: Hash requires an even number of arguments!");
                return null;
            }
            for (int i = 0; i < args.Length - 1; i += 2)
            {
                hashTable.Add(args[i], args[i + 1]);
            }
            return hashTable;
        }

        /// <summary>
        /// color string
        /// </summary>
        public static string RGB2Hex(Color color)
        {
            // Each channel is scaled to 0–255 and truncated. Example: r 1, g 0.5, b 0 gives 255,
            // 127 and 0, so the result is "ff7f00", without a leading '#'.
            return string.Format("{0:x2}{1:x2}{2:x2}", (int)(color.r * 255), (int)(color.g * 255), (int)(color.b * 255));
        }

        public static string RGB2Hex(int r, int g, int b)
        {
            return string.Format("{0:x2}{1:x2}{2:x2}", r, g, b);
        }

        public static string BuildString(params object[] strList)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < strList.Length; i++)
            {
                // A null element throws NullReferenceException here.
                sb.Append(strList[i].ToString());
            }
            return sb.ToString();
        }

        public static void SetLayer(GameObject obj, string layerName)
        {
            // NameToLayer returns -1 for a layer name that does not exist.
            int layId = LayerMask.NameToLayer(layerName);

            SetLayer(obj, layId);
        }

        /// <summary>
        /// Recurses depth-first, so every descendant gets the same layer.
        /// </summary>
        public static void SetLayer(GameObject obj, int layId)
        {
            obj.layer = layId;

            for (int i = 0; i < obj.transform.childCount; ++i)
            {
                SetLayer(obj.transform.GetChild(i).gameObject, layId);
            }
        }

        /// <summary>
        /// First tries Find on the direct path, which may contain '/' separators, then searches
        /// each child in order, depth-first. The first match wins, and null is returned when none
        /// is found.
        /// </summary>
        public static Transform FindDeepChild(GameObject _target, string _childName)
        {
            Transform resultTrs = null;
            resultTrs = _target.transform.Find(_childName);
            if (resultTrs == null)
            {
                foreach (Transform trs in _target.transform)
                {
                    resultTrs = FindDeepChild(trs.gameObject, _childName);
                    if (resultTrs != null)
                        return resultTrs;
                }
            }
            return resultTrs;
        }

        /// <summary>
        /// Behaves exactly like FindDeepChild, which it calls for the recursive search.
        /// </summary>
        public static Transform GetChild(GameObject _target, string _childName)
        {
            Transform resultTrs = null;
            resultTrs = _target.transform.Find(_childName);
            if (resultTrs == null)
            {
                foreach (Transform trs in _target.transform)
                {
                    resultTrs = FindDeepChild(trs.gameObject, _childName);
                    if (resultTrs != null)
                        return resultTrs;
                }
            }
            return resultTrs;
        }

        public static T FindDeepChild<T>(GameObject _target, string _childName) where T : Component
        {
            Transform trs = FindDeepChild(_target, _childName);
            if (trs != null)
                return trs.gameObject.GetComponent<T>();

            return null;
        }

        public static void AddChildToTarget(Transform target, Transform child)
        {
            // After parenting, the local transform is reset so that the child sits at the target's
            // origin with unit scale and no rotation. The child then takes the target's layer,
            // applied to its whole hierarchy.
            child.parent = target;
            child.localScale = Vector3.one;
            child.localPosition = Vector3.zero;
            child.localEulerAngles = Vector3.zero;

            MMUIHelper.SetLayer(child.gameObject, target.gameObject.layer);
        }

        public static void DestroyAllChildren(Transform root)
        {
            for (int i = 0; i < root.childCount; i++)
            {
                // Destroy is deferred to the end of the frame, so childCount and the indices stay
                // the same throughout this loop.
                GameObject.Destroy(root.GetChild(i).gameObject);
            }
        }

        /// <summary>
        /// Examples: 9,500,000 gives "9500000", 25,000,000 gives "25.00M" and 12,000,000,000 gives
        /// "12.00B".
        /// </summary>
        public static string GetSNDisplay(float value)
        {
            if (value <= 10000000)
            {
                return value.ToString("0");
            }
            else if (value <= 10000000000)
            {
                return (value / 1000000).ToString("0.00") + "M";
            }
            else
            {
                return (value / 1000000000).ToString("0.00") + "B";
            }
        }

        public static string GetRecoverString(int recoverSec)
        {
            // Example: 125 gives "2:5", because the seconds are not zero-padded.
            int recMin = recoverSec / 60;
            int recSec = recoverSec - recMin * 60;
            return recMin.ToString() + ":" + recSec.ToString();
        }

        /// <summary>
        /// Examples: 9 gives "0:09", 65 gives "1:05" and 3725 gives "1:2:5". Zero-padding is
        /// applied to seconds only when there is no hour part.
        /// </summary>
        public static string FormatSecDisplay(int totalSec)
        {
            int hour = totalSec / 3600;
            int minu = (totalSec - hour * 3600) / 60;
            int sec = totalSec - hour * 3600 - minu * 60;
            if (hour == 0 && minu == 0)
            {
                if (sec < 10)
                {
                    return string.Format("0:0{0}", sec);
                }
                else
                {
                    return string.Format("0:{0}", sec);
                }
            }
            else if (hour == 0 && minu != 0)
            {
                if (sec < 10)
                {
                    return string.Format("{0}:0{1}", minu, sec);
                }
                else
                {
                    return string.Format("{0}:{1}", minu, sec);
                }
            }
            else
            {
                return string.Format("{0}:{1}:{2}", hour, minu, sec);
            }
        }
    }
}
