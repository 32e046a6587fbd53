/*
 * Helpers that add fixed blank space to an IMGUI GUILayout layout by wrapping the space in its own
 * vertical or horizontal group.
 */
using UnityEngine;

namespace MMLib
{
    public class GUIHelper
    {
        /// <summary>
        /// 插入竖向空白
        /// </summary>
        /// <param name="space"></param>
        public static void InsertYSpace(float space = 5)
        {
            // The wrapping group fixes the axis of the space, whatever the direction of the
            // enclosing layout.
            GUILayout.BeginVertical();
            GUILayout.Space(space);
            GUILayout.EndVertical();
        }
        /// <summary>
        /// 插入横向空白
        /// </summary>
        /// <param name="space"></param>
        public static void InsertXSpace(float space = 5)
        {
            GUILayout.BeginHorizontal();
            GUILayout.Space(space);
            GUILayout.EndHorizontal();
        }
    }
}
