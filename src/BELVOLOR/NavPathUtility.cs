/*
 * Path helpers that resample a polyline into shorter pieces and measure distance on the horizontal
 * XZ plane only.
 */
using System.Collections.Generic;
using UnityEngine;

namespace BELVOLOR
{
	public static class NavPathUtility
	{
		public static List<Vector3> SmoothSimple(List<Vector3> path, float maxSegmentLength)
		{
			int count = path.Count;
			if (count < 2)
			{
				// With fewer than two points the same list instance is returned, not a copy.
				return path;
			}
			int newLength = 0;
			for (int i = 0; i < count - 1; ++i)
			{
				float distance = Vector3.Distance(path[i], path[i + 1]);
				newLength += Mathf.FloorToInt(distance / maxSegmentLength);
			}

            List<Vector3> newPath = new List<Vector3>(newLength+1);
			int newIdx = 0;

			float lastSegmentLen = 0;
			// Example: one edge from (0,0,0) to (10,0,0) with maxSegmentLength 4 gives 2 segments
			// and the points (0,0,0) and (5,0,0). The remainder of 2 carries over to the next
			// edge, and the final point (10,0,0) is appended after the loop.
			for (int i = 0; i < count - 1; ++i)
			{
				float distance = Vector3.Distance(path[i], path[i + 1]);
				int segments = Mathf.FloorToInt((distance + lastSegmentLen) / maxSegmentLength);
				float firstSegmentLen = lastSegmentLen / distance;

				Vector3 delta = path[i + 1] - path[i];
				for (int n = 0; n < segments; ++n)
				{
					newPath.Add(delta * System.Math.Max(0.0f, n / (float)segments - firstSegmentLen) + path[i]);
					++newIdx;
				}

				lastSegmentLen = (distance + lastSegmentLen) % maxSegmentLength;
			}
			newPath.Add(path[path.Count - 1]);
			return newPath;
		}

		public static float XZDistance(Vector3 distance)
		{
			// The parameter is a copy, so zeroing y does not affect the caller.
			distance.y = 0;
			return distance.magnitude;
		}

		public static float XZDistance(Vector3 a, Vector3 b)
		{
			return XZDistance(a - b);
		}
	}
}
