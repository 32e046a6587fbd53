/*
 * Wraps one reusable NavPath that grid A* searches fill in place; callers check it with HasNavPath
 * and clear it with ResetNavPath.
 */
using System.Collections.Generic;
using UnityEngine;
using MMLib;

namespace BELVOLOR
{
	public class NavModule
	{
		public NavPath Path { get; private set; }

		public NavModule()
		{
			Path = new NavPath();
		}

		/// <summary>
		/// 通过A*算法计算路径
		/// </summary>
		public bool CalculatePathByGrid(Vector3 sourcePosition, Vector3 targetPosition, byte nAreaMask)
		{

			MMSingleton<GridNavManager>.Instance.CalculatePath(sourcePosition, targetPosition, Path, nAreaMask);
			// Failure is reported only by the PathInvalid status; any other status counts as
			// success.
			return Path.Status == NavPathStatus.PathInvalid ? false : true;
		}

		/// <summary>
		/// Copies every corner except index 0, the starting point; an empty or one-corner array
		/// leaves the list empty.
		/// </summary>
		protected void CopyPathCornerWithoutBegin(List<Vector3> pathList, Vector3[] corners)
		{
			pathList.Clear();
			for (int i = 1, imax = corners.Length; i < imax; i++)
			{
				pathList.Add(corners[i]);
			}
		}

		public bool HasNavPath()
		{
			if (Path != null
				&& Path.Status != NavPathStatus.PathInvalid
				&& Path.PathList != null
				&& Path.PathList.Count > 0)
			{
				return true;
			}
			return false;
		}

		public void ResetNavPath()
		{
			Path.PathList.Clear();
			Path.Status = NavPathStatus.PathInvalid;
		}

		public void OnUpdate()
		{
		}
	}
}
