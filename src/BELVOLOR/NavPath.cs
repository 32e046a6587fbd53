/*
 * Holds a navigation query result: its status and the points along the path found.
 */
using System.Collections.Generic;
using UnityEngine;

namespace BELVOLOR {
    /// <summary>
    /// 存储NavMesh寻路的结果
    /// </summary>
    public class NavPath {
        //存储寻路结果
        public NavPathStatus Status;
        public List<Vector3> PathList = new List<Vector3>();
    }
}
