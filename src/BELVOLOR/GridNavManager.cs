/*
 * Loads a binary grid of walkable cells and answers walkability queries, tracks per-cell dynamic
 * block counts for units standing on the grid, and computes paths. A world position maps to a cell
 * by dividing x and z by the cell size and truncating, with x giving the column and z the row. A
 * path request first tries a straight walk across cells. If that fails, it runs an A* search over
 * eight neighbours, using a binary heap and parent arrays, then thins the result into waypoints.
 * The search scratch arrays are allocated only when grid data loads, so Initialize must succeed
 * before any query. The arrays and the m_nThroughNear* fields are shared by every search, so
 * searches must not run at the same time.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace BELVOLOR
{
    /// <summary>
    /// 导航栅格管理器
    /// </summary>
    public class GridNavManager: MMLib.MMSingleton<GridNavManager>
    {        
        //导航栅格数据
        protected GridNode[] m_GridDataArray;
        //栅格宽度
        protected int m_nGridWidthCount;
        //栅格高度
        protected int m_nGridHeighCount;
        //栅格大小
        protected float m_fGridSize;



        //自己的标识
        protected int m_nOnClosedListIndex;
        /// <summary>
        /// The open marker is always the closed marker minus 1. Both rise by 2 for each search, so
        /// values that m_nWhichList holds from earlier searches never equal the current markers,
        /// and the array needs no clearing between searches.
        /// </summary>
        protected int m_nOnOpenListIndex;
        //栅格的状态
        protected int[,] m_nWhichList;
        /// <summary>
        /// A 1-based binary heap of open-list ids. Slot 1 holds the id with the lowest F, and the
        /// children of slot n are at 2n and 2n+1. Slot 0 is never used.
        /// </summary>
        protected int[] m_nOpenList;
        /// <summary>
        /// Indexed by open-list id, not by heap slot. Together with m_nOpenY, it gives the cell
        /// that each id stands for.
        /// </summary>
        protected int[] m_nOpenX;
        protected int[] m_nOpenY;
        /// <summary>
        /// Indexed by cell [x, z]. It holds the cost from the start: 10 per straight step and 14
        /// per diagonal step. Only cells touched in the current search hold meaningful values.
        /// </summary>
        protected int[,] m_nGcost;
        /// <summary>
        /// Indexed by open-list id. The value is 10 times the Manhattan distance from that id's
        /// cell to the target cell.
        /// </summary>
        protected int[] m_nHcost;  // heuristic
        /// <summary>
        /// Indexed by open-list id. It is the key that orders the heap in m_nOpenList.
        /// </summary>
        protected int[] m_nFcost;  // G+H
        /// <summary>
        /// Per-cell predecessor coordinates. Path reconstruction follows them from the target back
        /// to the start cell.
        /// </summary>
        protected int[,] m_nParentX;
        protected int[,] m_nParentY;
        /// <summary>
        /// Number of cells on the reconstructed path, counting the target but not the start.
        /// SmoothPath reads this value.
        /// </summary>
        protected int m_nPathLength;
        /// <summary>
        /// Holds (x, z) pairs at 2*i and 2*i+1 for each path cell, in order from start to target.
        /// Two ints are reserved per grid cell.
        /// </summary>
        protected int[] m_nPathBank;
        /// <summary>
        /// Counts the nodes expanded by the current search. The search stops when the count reaches
        /// the requested depth.
        /// </summary>
        protected int m_nSearchDepthCounter;

        /// <summary>
        /// The best cell reached so far. FindAStarPath sets it to the expanded cell with the
        /// smallest H, preferring smaller G on ties. CanFindStraightPath overwrites it with the
        /// last traversable cell on its line.
        /// </summary>
        protected int m_nThroughNearIndexX;
        protected int m_nThroughNearIndexY;
        /// <summary>
        /// Open-list id of the best cell. Id 1 is always the start cell, so a value above 1 means
        /// the search reached some other cell.
        /// </summary>
        protected int m_nThroughNearID;
        
        /// <summary>
        /// Scratch list for SmoothPath. It holds the start position followed by every cell centre
        /// on the path, and is rebuilt on each call.
        /// </summary>
        protected List<Vector3> m_nPathList= new List<Vector3>();
        
        //缓存可以通行的点
        protected List<Vector3> m_CacheWalkablePosition= new List<Vector3>();

        /// <summary>
        /// Same value as m_nGridWidthCount.
        /// </summary>
        public int GirdWidthCount
        {
            get {return m_nGridWidthCount;}
        }

        /// <summary>
        /// 栅格高度
        /// </summary>
        public int GridHeighCount
        {
            get { return m_nGridHeighCount;}
        }

        /// <summary>
        /// 栅格大小
        /// </summary>
        public float GridSize
        {
            get { return m_fGridSize; }
        }

        /// <summary>
        /// Cell count of the loaded grid. It is 0 before any successful load.
        /// </summary>
        public int GridNodeLength
        {
            get { return m_GridDataArray == null ? 0 : m_GridDataArray.Length; }

        }

        /// <summary>
        /// A null or empty path does nothing, so any grid loaded earlier stays in place.
        /// </summary>
        public  void Initialize(string strGridDataPath)
        {
            if (!string.IsNullOrEmpty(strGridDataPath))
            {
                LoadGridData(strGridDataPath);
            }
        }

        
        /// <summary>
        /// // 加载网格数据
        /// </summary>
        /// <param name="strGridDataPath"></param>
        protected void LoadGridData(string strGridDataPath)
        {
            MMLib.MMLogger.Log("加载导航数据: " + strGridDataPath);
            // When the asset is missing, the method returns before any field is touched, so the
            // previous grid and scratch arrays stay in use.
            TextAsset asset = ResourceManager.Instance.LoadConfig(strGridDataPath);
            if (asset == null)
            {
                return;
            }
            MemoryStream stream = new MemoryStream(asset.bytes);
            BinaryReader reader = new BinaryReader(stream);
            // The expected layout is a float cell size, an int32 width and an int32 height. These
            // are followed by one byte flag and one float height per cell, with rows as the outer
            // loop and columns as the inner loop. BinaryReader reads these values little-endian.
            m_fGridSize = reader.ReadSingle();
            m_nGridWidthCount = reader.ReadInt32();
            m_nGridHeighCount = reader.ReadInt32();
            int nLength = m_nGridHeighCount * m_nGridWidthCount;

            m_GridDataArray = new GridNode[nLength];
            // Per-cell scratch arrays get one spare entry in each dimension. Open-list arrays are
            // indexed by id, which starts at 1, and each cell gets at most one id per search, so
            // width*height+2 entries leave room.
            m_nWhichList = new int[m_nGridWidthCount + 1, m_nGridHeighCount + 1];
            m_nOpenList = new int[m_nGridWidthCount * m_nGridHeighCount + 2];
            m_nOpenX = new int[m_nGridWidthCount * m_nGridHeighCount + 2];
            m_nOpenY = new int[m_nGridWidthCount * m_nGridHeighCount + 2];
            m_nGcost = new int[m_nGridWidthCount + 1, m_nGridHeighCount + 1];
            m_nHcost = new int[m_nGridWidthCount * m_nGridHeighCount + 2];
            m_nFcost = new int[m_nGridWidthCount * m_nGridHeighCount + 2];
            m_nParentX = new int[m_nGridWidthCount + 1, m_nGridHeighCount + 1];
            m_nParentY = new int[m_nGridWidthCount + 1, m_nGridHeighCount + 1];
            // Two ints per cell, enough for a path that visits every cell once.
            m_nPathBank = new int[nLength * 2];

            int nIndex = 0;
            for (int j = 0; j < m_nGridHeighCount; j++)
            {
                for (int i = 0; i < m_nGridWidthCount; i++)
                {
                    // With width 100, column 3 and row 2 give index 2 * 100 + 3 = 203.
                    nIndex = j * m_nGridWidthCount + i;
                    m_GridDataArray[nIndex].nFlag = reader.ReadByte();
                    m_GridDataArray[nIndex].fHeight = reader.ReadSingle();
                    // Dynamic counts start at zero on every load. Any blocks added against an
                    // earlier grid are dropped.
                    m_GridDataArray[nIndex].nDynamicBlock = 0;
                }
            }
            reader.Close();
            stream.Close();
        }

        /// <summary>
        /// 添加栅格的阻塞点
        /// </summary>
        /// <param name="pos"></param>
        public void AddBlock(Vector3 pos)
        {
            // The cast truncates toward zero, so small negative coordinates fall into cell 0. With
            // a cell size of 0.5, x = -0.3 gives -0.6, which truncates to column 0.
            int nGridPosX = (int)(pos.x / m_fGridSize);
            int nGridPosY = (int)(pos.z / m_fGridSize);
            if (nGridPosX < 0 || nGridPosX >= m_nGridWidthCount)
            {
                return;
            }
            if (nGridPosY < 0 || nGridPosY >= m_nGridHeighCount)
            {
                return;
            }
            // No reference cell is recorded here. The matching ReleaseBlock(Vector3) has to map to
            // the same cell for the count to return to its earlier value.
            m_GridDataArray[nGridPosY * m_nGridWidthCount + nGridPosX].AddBlock();

        }
        /// <summary>
        /// 释放栅格的阻塞点
        /// </summary>
        /// <param name="pos"></param>
        public void ReleaseBlock(Vector3 pos)
        {
            int nGridPosX = (int)(pos.x / m_fGridSize);
            int nGridPosY = (int)(pos.z / m_fGridSize);
            if (nGridPosX < 0 || nGridPosX >= m_nGridWidthCount)
            {
                return;
            }
            if (nGridPosY < 0 || nGridPosY >= m_nGridHeighCount)
            {
                return;
            }
            m_GridDataArray[nGridPosY * m_nGridWidthCount + nGridPosX].ReleaseBlock();
        }
        /// <summary>
        /// 添加阻塞块
        /// </summary>
        /// <param name="Position">位置</param>
        /// <param name="nRefGridIndexX">X栅格索引</param>
        /// <param name="nRefGridIndexY">Y栅格索引</param>
        /// <param name="nBlockSize">阻塞块大小</param>
        public void AddBlock(Vector3 Position,ref int nRefGridIndexX, ref  int nRefGridIndexY,  int nBlockSize)
        {
            // Places a square footprint of nBlockSize cells around the cell under Position. It
            // records that centre cell in the ref pair so RefreshBlock and ReleaseBlock(ref...)
            // can later act on the same footprint.
            int nGridPosX = WorldToGridPosX(Position.x);
            int nGridPosY = WorldToGridPosY(Position.z);
            if (nBlockSize == 0)
            {
                return;
            }
            if (nGridPosX < 0 || nGridPosX >= m_nGridWidthCount)
            {
                return;
            }
            if (nGridPosY < 0 || nGridPosY >= m_nGridHeighCount)
            {
                return;
            }
            // When the recorded cell already equals the target cell, the method returns without
            // adding, so calling it again at the same spot does not count the unit twice.
            if (nGridPosX == nRefGridIndexX && nGridPosY == nRefGridIndexY)
            {
                return;
            }

            int nLeft = nGridPosX;
            int nRight = nGridPosX;
            int nTop = nGridPosY;
            int nBottom = nGridPosY;
            //单位占据了一格
            if (nBlockSize == 1)
            {
                m_GridDataArray[nGridPosY * m_nGridWidthCount + nGridPosX].AddBlock();
            }
            else
            {
                // With size 3, half is 1, so columns x-1 to x+1 are covered. With size 2, half is
                // also 1, giving columns x-1 to x, so even sizes extend toward the lower indices.
                // Cells that fall outside the grid are skipped, but the centre cell is still
                // recorded.
                int nHalf = nBlockSize / 2;
                nLeft = ( nGridPosX - nHalf);
                nRight = nLeft + nBlockSize - 1;
                nTop = nGridPosY - nHalf;
                nBottom = nTop + nBlockSize - 1;
                for (int j = nTop; j <= nBottom; j++)
                {
                    for (int i = nLeft; i <= nRight; i++)
                    {
                        if (i < 0 || i >= m_nGridWidthCount)
                        {
                            continue;
                        }
                        if (j < 0 || j >= m_nGridHeighCount)
                        {
                            continue;
                        }
                        m_GridDataArray[j * m_nGridWidthCount + i].AddBlock();
                    }
                }
            }
            // The ref pair changes only after a placement. Each early return above leaves it as it
            // was.
            nRefGridIndexX = nGridPosX;
            nRefGridIndexY = nGridPosY;
        }
        /// <summary>
        /// 刷新阻块
        /// </summary>
        /// <param name="Position"></param>
        /// <param name="nRefGridIndexX"></param>
        /// <param name="nRefGridIndexY"></param>
        /// <param name="nBlockSize"></param>
        public void RefreshBlock(Vector3 Position, ref int nRefGridIndexX, ref int nRefGridIndexY, int nBlockSize)
        {
            // Moves a unit's footprint. It releases the footprint at the recorded cell, then adds
            // one at the cell under Position.
            int nGridPosX = WorldToGridPosX(Position.x);
            int nGridPosY = WorldToGridPosY(Position.z);
            if (nBlockSize == 0)
            {
                return;
            }
            if (nGridPosX < 0 || nGridPosX >= m_nGridWidthCount)
            {
                return;
            }
            if (nGridPosY < 0 || nGridPosY >= m_nGridHeighCount)
            {
                return;
            }
            // Staying in the same cell leaves counts untouched. A size of 0, or a new position
            // outside the grid, returns before the release, so the old footprint stays counted.
            if (nGridPosX == nRefGridIndexX && nGridPosY == nRefGridIndexY)
            {
                return;
            }
            // This sets the ref pair to -1. The ref pair is rewritten with the new cell at the end
            // of the method.
            ReleaseBlock(ref nRefGridIndexX, ref nRefGridIndexY, nBlockSize);
            int nLeft = nGridPosX;
            int nRight = nGridPosX;
            int nTop = nGridPosY;
            int nBottom = nGridPosY;
            //单位占据了一格
            if (nBlockSize == 1)
            {
                m_GridDataArray[nGridPosY * m_nGridWidthCount + nGridPosX].AddBlock();
            }
            else
            {
                int nHalf = nBlockSize / 2;
                nLeft = (nGridPosX - nHalf);
                nRight = nLeft + nBlockSize - 1;
                nTop = nGridPosY - nHalf;
                nBottom = nTop + nBlockSize - 1;
                for (int j = nTop; j <= nBottom; j++)
                {
                    for (int i = nLeft; i <= nRight; i++)
                    {
                        if (i < 0 || i >= m_nGridWidthCount)
                        {
                            continue;
                        }
                        if (j < 0 || j >= m_nGridHeighCount)
                        {
                            continue;
                        }
                        m_GridDataArray[j * m_nGridWidthCount + i].AddBlock();
                    }
                }
            }
            nRefGridIndexX = nGridPosX;
            nRefGridIndexY = nGridPosY;
        }
        /// <summary>
        /// 释放小兵的阻档
        /// </summary>
        /// <param name="nGirdIndex"></param>
        /// <param name="nBlockSize"></param>
        public void ReleaseBlock(ref int nRefGridIndexX, ref int nRefGridIndexY, int nBlockSize)
        {
            //小兵阻块还没有创建出来
            if (nBlockSize == 0)
            {
                return;
            }
            int nGridPosX = nRefGridIndexX;
            int nGridPosY = nRefGridIndexY;
            //小兵阻块还没有创建出来
            if (nGridPosX == -1 || nGridPosY == -1)
            {
                return;
            }
            if (nGridPosX < 0 || nGridPosX >= m_nGridWidthCount)
            {
                return;
            }
            if (nGridPosY < 0 || nGridPosY >= m_nGridHeighCount)
            {
                return;
            }

            int nLeft = nGridPosX;
            int nRight = nGridPosX;
            int nTop = nGridPosY;
            int nBottom = nGridPosY;
            //单位占据了一格
            if (nBlockSize == 1)
            {
                m_GridDataArray[nGridPosY * m_nGridWidthCount + nGridPosX].ReleaseBlock();
            }
            else
            {
                int nHalf = nBlockSize / 2;
                nLeft = (nGridPosX - nHalf);
                nRight = nLeft + nBlockSize - 1;
                nTop = nGridPosY - nHalf;
                nBottom = nTop + nBlockSize - 1;
                for (int j = nTop; j <= nBottom; j++)
                {
                    for (int i = nLeft; i <= nRight; i++)
                    {
                        if (i < 0 || i >= m_nGridWidthCount)
                        {
                            continue;
                        }
                        if (j < 0 || j >= m_nGridHeighCount)
                        {
                            continue;
                        }
                        m_GridDataArray[j * m_nGridWidthCount + i].ReleaseBlock();
                    }
                }
            }
            // Resetting to -1 makes a second release of the same unit return early without
            // touching any counts.
            nRefGridIndexX = -1;
            nRefGridIndexY = -1;
        }
        /// <summary>
        /// 某个点是否可以通行
        /// </summary>
        /// <param name="pos"></param>
        /// <returns></returns>
        public bool IsTraversable(Vector3 pos)
        {
            // Takes no area mask. Because IsBlocked treats out-of-grid cells as blocked, positions
            // outside the grid come back false.
            return !IsBlocked(pos);
        }
        /// <summary>
        /// 某个点是否可以通行
        /// </summary>
        /// <param name="pos"></param>
        /// <returns></returns>
        public bool IsTraversable(int nGridIndexX,int nGridIndexZ,byte nAreaMask)
        {
            // Takes no bounds check, so indices must already be in range. Every caller in this
            // class checks the range first, or derives the indices from a cell it has already
            // checked.
            var grid = m_GridDataArray[nGridIndexZ * m_nGridWidthCount + nGridIndexX];
            return grid.IsEnable(nAreaMask) && !grid.IsDynamicBlocked();
        }
        
        /// <summary>
        /// 某个点是否可以通行
        /// </summary>
        /// <param name="pos"></param>
        /// <returns></returns>
        public bool IsTraversable(Vector3 pos,byte nAreaMask)
        {
            // Out-of-grid positions are reported as not traversable.
            int nGridPosX = (int)(pos.x / m_fGridSize);
            int nGridPosZ = (int)(pos.z / m_fGridSize);
            if (nGridPosX < 0 || nGridPosX >= m_nGridWidthCount)
            {
                return false;
            }
            if (nGridPosZ < 0 || nGridPosZ >= m_nGridHeighCount)
            {
                return false;
            }
            var grid= m_GridDataArray[nGridPosZ * m_nGridWidthCount + nGridPosX];
            return grid.IsEnable(nAreaMask) && !grid.IsDynamicBlocked();
        }
        
        /// <summary>
        /// 当前位置是否被阻塞
        /// </summary>
        /// <param name="pos"></param>
        /// <returns></returns>
        public bool IsBlocked(Vector3 pos)
        {
            int nGridPosX = (int)(pos.x / m_fGridSize);
            int nGridPosZ = (int)(pos.z / m_fGridSize);
            return IsBlocked(nGridPosX, nGridPosZ);
        }
        /// <summary>
        /// 当前位置是否被阻塞
        /// </summary>
        /// <param name="pos"></param>
        /// <returns></returns>
        public bool IsBlocked(int nGridIndexX, int nGridIndexZ)
        {
            // Out-of-range indices count as blocked, so the grid edge acts as a wall for every
            // caller.
            if (nGridIndexX < 0 || nGridIndexX >= m_nGridWidthCount)
            {
                return true;
            }
            if (nGridIndexZ < 0 || nGridIndexZ >= m_nGridHeighCount)
            {
                return true;
            }
            return m_GridDataArray[nGridIndexZ * m_nGridWidthCount + nGridIndexX].IsBlocked();
        }
        /// <summary>
        /// 当前位置是否静态阻塞点
        /// </summary>
        /// <param name="nGridIndexX"></param>
        /// <param name="nGridIndexZ"></param>
        /// <returns></returns>
        public bool IsStaticBlocked(int nGridIndexX, int nGridIndexZ)
        {
            if (nGridIndexX < 0 || nGridIndexX >= m_nGridWidthCount)
            {
                return true;
            }
            if (nGridIndexZ < 0 || nGridIndexZ >= m_nGridHeighCount)
            {
                return true;
            }
            return m_GridDataArray[nGridIndexZ * m_nGridWidthCount + nGridIndexX].IsStaticBlocked();
        }
        /// <summary>
        /// 当前的动态阻块
        /// </summary>
        /// <param name="nGridIndexX"></param>
        /// <param name="nGridIndexZ"></param>
        /// <returns></returns>
        public int GetDynamicBlock(int nGridIndexX, int nGridIndexZ)
        {
            // Out-of-range cells report int.MaxValue, so checks such as "<= 1" fail for them.
            if (nGridIndexX < 0 || nGridIndexX >= m_nGridWidthCount)
            {
                return int.MaxValue;
            }
            if (nGridIndexZ < 0 || nGridIndexZ >= m_nGridHeighCount)
            {
                return int.MaxValue;
            }
            return m_GridDataArray[nGridIndexZ * m_nGridWidthCount + nGridIndexX].GetDynamicBlock();
        }

        /// <summary>
        /// 当前这个点是否被阻塞
        /// </summary>
        /// <param name="pos">位置</param>
        /// <param name="nRefGridIndexX">阻塞块所在的索引X</param>
        /// <param name="nRefGridIndexY">阻塞块所在的索引Y</param>
        /// <param name="nBlockSize">阻块块的大小</param>
        /// <returns></returns>
        public bool IsBlocked(Vector3 pos, ref int nRefGridIndexX, ref int nRefGridIndexY, int nBlockSize)
        {
            // The same truncating conversion as WorldToGridPosX and WorldToGridPosY.
            int nGridIndexX=(int)(pos.x/m_fGridSize);
            int nGridIndexZ=(int)(pos.z/m_fGridSize);
            // A unit with no footprint never counts as blocked.
            if (nBlockSize == 0)
            {
                return false;
            }
            // When the query lands on a cell this unit is already recorded as occupying, that
            // cell carries the unit's own count. It is only treated as blocked if it is statically
            // blocked or counts at least 2, meaning someone else is there too.
            if (nBlockSize == 1)
            {
                if (nGridIndexX == nRefGridIndexX && nGridIndexZ == nRefGridIndexY)
                {
                    return IsStaticBlocked(nGridIndexX, nGridIndexZ) || (GetDynamicBlock(nGridIndexX, nGridIndexZ) >= 2);
                }
            }
            else if (nRefGridIndexX != -1 && nRefGridIndexY != -1)
            {

                // For a multi-cell unit the footprint is the one AddBlock placed, centred on the
                // recorded cell nRefGridIndexX/Y; -1 there means nothing is placed, so there is no
                // own count to discount.
                int nHalf = nBlockSize / 2;
                int nLeft = nGridIndexX;
                int nRight = nGridIndexX ;
                int nTop = nGridIndexZ ;
                int nBottom = nGridIndexZ ;
                //这个是中心点偏左下的格子
                nLeft =nRefGridIndexX - nHalf;
                nRight = nLeft + nBlockSize - 1;
                nTop = nRefGridIndexY- nHalf;
                nBottom = nTop + nBlockSize - 1;
                // With the recorded centre at (10,10) and size 3, the footprint covers columns and
                // rows 9 to 11. A query at (11,9) falls inside it, so the unit's own count is
                // discounted there.
                for (int j = nTop; j <= nBottom; j++)
                {
                    for (int i = nLeft; i <= nRight; i++)
                    {
                        if (nGridIndexX == i && nGridIndexZ == j)
                        {
                            return IsStaticBlocked(i, j) || (GetDynamicBlock(i, j) >= 2);
                        }
                    }
                }
            }
            // When the query cell is outside the unit's own footprint, the plain blocked test
            // applies.
            return IsBlocked(nGridIndexX, nGridIndexZ);
        }



        /// <summary>
		/// 找到最近的可通行的网格
		/// </summary>
		/// <param name="target"></param>
		/// <param name="nFindDepth"></param>
		/// <returns></returns>
		public Vector3 FindNearestWalkableGrid(Vector3 target,byte nAreaMask, int nFindDepth = 100)
        {
            // Gives back the cell centre of the nearest traversable cell. It searches outward in
            // squares of growing radius around the target's cell.
            int nCenterX = (int)(target.x / m_fGridSize);
            int nCenterY = (int)(target.z / m_fGridSize);
            // A traversable target is returned exactly, keeping its position inside the cell.
            if (IsTraversable(target,nAreaMask))
            {
                return target;
            }
            // Radius i scans the full square of side 2i+1. When nothing is traversable within
            // nFindDepth rings, the original target comes back unchanged.
            for (int i = 1; i <= nFindDepth; i++)
            {
                int nMinX = nCenterX - i;
                int nMaxX = nCenterX + i;
                int nMinY = nCenterY - i;
                int nMaxY = nCenterY + i;
                //寻找最近的通行点
                bool bFind = false;
                int nFindX = 0;
                int nFindY = 0;
                int nFindDist = 0;
                for (int j = nMinY; j <= nMaxY; j++)
                {
                    for (int k = nMinX; k <= nMaxX; k++)
                    {
                        if (k < 0 || k >= m_nGridWidthCount)
                        {
                            continue;
                        }
                        if (j < 0 || j >= m_nGridHeighCount)
                        {
                            continue;
                        }
                        if (!IsTraversable(k,j,nAreaMask))
                        {
                            continue;
                        }
                        // Keeps the traversable cell nearest the centre cell; on ties the first
                        // one scanned, lower row first, then lower column.
                        int nDist = (k - nCenterX) * (k - nCenterX) + (j - nCenterY) * (j - nCenterY);
                        if (bFind && nDist >= nFindDist)
                        {
                            continue;
                        }
                        bFind = true;
                        nFindX = k;
                        nFindY = j;
                        nFindDist = nDist;
                    }
                }
                if (bFind)
                {
                    // Converts the chosen cell to its world centre. With a cell size of 2, column
                    // 3 maps to x = 3 * 2 + 1 = 7. The y value of target is left as it was.
                    target.x = nFindX * m_fGridSize + 0.5f * m_fGridSize;
                    target.z = nFindY * m_fGridSize + 0.5f * m_fGridSize;
                    break;
                }
            }
            return target;
        }


        /// <summary>
		/// 计算路线
		/// </summary>
		/// <param name="targetPosition"></param>
		public bool CalculatePath(Vector3 sourcePosition, Vector3 targetPosition, NavPath path)
        {
            // The path list is emptied first, so a failed search leaves it empty. This overload
            // passes mask 255, so all area bits are allowed.
            path.PathList.Clear();
            if (CanFindStraightPath(sourcePosition.x, sourcePosition.z, targetPosition.x, targetPosition.z, 255))
            {
                // When the straight walk succeeds, the path is a single waypoint: the exact
                // target.
                path.Status = NavPathStatus.PathStraight;
                path.PathList.Add(targetPosition);
                return true;
            }
            return FindAStarPath(sourcePosition, targetPosition, path, 255);
        }
        /// <summary>
        /// 计算到目标的动作
        /// </summary>
        /// <param name="targetPosition"></param>
        public bool CalculatePath(Vector3 sourcePosition, Vector3 targetPosition, NavPath path,byte areaMask)
        {
            // Same flow as the overload above, with a caller-chosen area mask passed to both the
            // straight-line test and the A* search.
            path.PathList.Clear();
            if (CanFindStraightPath(sourcePosition.x, sourcePosition.z, targetPosition.x, targetPosition.z, areaMask))
            {
                path.Status = NavPathStatus.PathStraight;
                path.PathList.Add(targetPosition);
                return true;
            }
            return FindAStarPath(sourcePosition, targetPosition, path,areaMask);
        }
        /// <summary>
        /// 找到A星路径
        /// </summary>
        /// <param name="sourcePosition"></param>
        /// <param name="targetPosition"></param>
        /// <param name="path"></param>
        /// <param name="nAreaMask"></param>
        /// <param name="nSearchDepth"></param>
        /// <returns></returns>
        public bool FindAStarPath( Vector3 sourcePosition, Vector3 targetPosition,NavPath path,byte nAreaMask, int nSearchDepth = 2018)
        {
            // Returns false only for PathInvalid. PathPartial still returns true, with a path that
            // ends at the nearest cell the search reached.
            path.PathList.Clear();
            path.Status = FindAStarPath(sourcePosition.x, sourcePosition.z, targetPosition.x, targetPosition.z, nSearchDepth,nAreaMask);
            if (path.Status== NavPathStatus.PathInvalid)
            {
                path.PathList.Clear();
                return false;
            }
            //路径优化
            SmoothPath(sourcePosition, targetPosition, path, nAreaMask);
            return true;
        }

        /// <summary>
        /// 寻路（可以找到寻找到的最近可以到达的位置)
        /// </summary>
        /// <param name="fStartX"></param>
        /// <param name="fStartZ"></param>
        /// <param name="fTargetX"></param>
        /// <param name="fTargetZ"></param>
        /// <param name="nSearchDepth"></param>
        /// <returns></returns>
        protected NavPathStatus FindAStarPath(float fStartX, float fStartZ, float fTargetX, float fTargetZ, int nSearchDepth,byte nAreaMask)
        {
            // Returns PathComplete, PathPartial or PathInvalid. On success it leaves the cell
            // sequence in m_nPathBank and its length in m_nPathLength.
            int nParentX = 0;
            int nParentZ = 0;
            int nLocationOnOpenListID = 0;
            //开放列表的ID
            int nAStarOpenListID = 1;
            //上一个开放列表的索引
            int nAStarLastValidOpenListIndex = 0;
            int nAStarTemporyID = 0;
            int nTempGcost = 0;
            int nAddedGcost = 0;
            //格子可以遍历的状态
            GridState nGridTraversableState = GridState.Blocked;
            NavPathStatus nCalculatePathStatus = NavPathStatus.PathInvalid;

            // Cells are taken from world x and z by truncating division, as in the other lookups.
            int nStartX = (int)(fStartX / m_fGridSize);
            int nStartZ = (int)(fStartZ / m_fGridSize);
            int nTargetX = (int)(fTargetX / m_fGridSize);
            int nTargetZ = (int)(fTargetZ / m_fGridSize);
            
            //起点和终点是非法的
            if (nStartX < 0 || nStartX >= m_nGridWidthCount || nStartZ < 0 || nStartZ >= m_nGridHeighCount)
            {
                return NavPathStatus.PathInvalid;
            }

            if (nTargetX < 0 || nTargetX >= m_nGridWidthCount || nTargetZ < 0 || nTargetZ >= m_nGridHeighCount)
            {
                return NavPathStatus.PathInvalid;
            }
            // Reset some variables that need to be cleared 
            if (m_nOnClosedListIndex > 1000000) 
            {
                for (int i = 0; i < m_nGridWidthCount; i++)
                    for (int j = 0; j < m_nGridHeighCount; j++)
                        m_nWhichList[i, j] = 0;
                m_nOnClosedListIndex = 10;
            }
            m_nOnClosedListIndex = m_nOnClosedListIndex + 2; //changing the values of onOpenList and onClosed list is faster than redimming whichList() array
            m_nOnOpenListIndex = m_nOnClosedListIndex - 1;
            m_nPathLength = 0;
            m_nSearchDepthCounter = 0;


            // The start cell always holds open-list id 1, so its H is stored at index 1.
            m_nGcost[nStartX, nStartZ] = 0; //reset start node's G value to 0
            // For a start 5 columns and 0 rows from the target, H = 10 * 5 = 50.
            m_nHcost[1] = 10 * (UnityEngine.Mathf.Abs(nStartX - nTargetX) + UnityEngine.Mathf.Abs(nStartZ - nTargetZ));

            nAStarLastValidOpenListIndex = 1;
            // Seeds the heap with id 1 in slot 1, and makes the start cell the best-reached cell.
            m_nOpenList[1] = 1;  //assign it as the top (and currently only) node in the open list
            m_nOpenX[1] = nStartX;
            m_nOpenY[1] = nStartZ;
            m_nThroughNearIndexX = nStartX;
            m_nThroughNearIndexY = nStartZ;
            m_nThroughNearID = 1;
            // Each pass pops the lowest-F node, closes it and considers its eight neighbours. The
            // loop ends when the target enters the open list, when the open list empties, or after
            // nSearchDepth passes.
            do
            {
                if (nAStarLastValidOpenListIndex != 0)//如果开放列表不是空的，则取出开放列表的第一个节点进行处理
                {
                    //open list is not empty
                    // take the requested array element and store it as the parent 
                    nParentX = m_nOpenX[m_nOpenList[1]];
                    nParentZ = m_nOpenY[m_nOpenList[1]];

                    // A popped node becomes the new best-reached cell when its H is smaller than
                    // the current best's. On equal H, the check below picks the node with the
                    // smaller G.
                    if (m_nHcost[m_nOpenList[1]] < m_nHcost[m_nThroughNearID])
                    {
                        m_nThroughNearIndexX = nParentX;
                        m_nThroughNearIndexY = nParentZ;
                        m_nThroughNearID = m_nOpenList[1];
                    }

                    if (m_nHcost[m_nOpenList[1]] == m_nHcost[m_nThroughNearID]
                        && m_nGcost[nParentX, nParentZ] < m_nGcost[m_nThroughNearIndexX, m_nThroughNearIndexY])
                    {
                        m_nThroughNearIndexX = nParentX;
                        m_nThroughNearIndexY = nParentZ;
                        m_nThroughNearID = m_nOpenList[1];
                    }

                    // close requested parent (we are currently examining it)
                    m_nWhichList[nParentX, nParentZ] = m_nOnClosedListIndex;
                    //
                    // delete top node, then sort the list by resorting all the other elements
                    //reorganize the open list
                    m_nOpenList[1] = m_nOpenList[nAStarLastValidOpenListIndex];  //take last place in the open list and make it the top node
                    nAStarLastValidOpenListIndex--;  //open list has been cut/shortened by 1

                    // sort the list by resorting all the other branches
                    nLocationOnOpenListID = 1;  // start at the top of the tree

                    // Sift down: the node that moved to slot 1 swaps with its smaller child until
                    // neither child is smaller. Because of ">=", the node also moves down when it
                    // ties with a child.
                    while (true)
                    {
                        int currentLocationID = nLocationOnOpenListID;
                        int nextLocationID = 2 * currentLocationID;
                        int nextLocationID2 = nextLocationID + 1;

                        //as long as there is a #2 child, there will be a #1 child as well
                        //left node is stored at 2*index, right one is 2*index+1
                        if (nextLocationID2 <= nAStarLastValidOpenListIndex)
                        {
                            //both children exist, verify that parent is the smaller one. 
                            if (m_nFcost[m_nOpenList[currentLocationID]] >= m_nFcost[m_nOpenList[nextLocationID]])
                            {
                                nLocationOnOpenListID = nextLocationID;
                            }
                            if (m_nFcost[m_nOpenList[nLocationOnOpenListID]] >= m_nFcost[m_nOpenList[nextLocationID2]])
                            { //choose the smallest child node (if necessary) 
                                nLocationOnOpenListID = nextLocationID2;
                            }
                        }
                        // check if we have and considered the second last open list element
                        else if (nextLocationID <= nAStarLastValidOpenListIndex)
                        {
                            //only one child exists, verify that parent is the smaller one. 
                            if (m_nFcost[m_nOpenList[currentLocationID]] >= m_nFcost[m_nOpenList[nextLocationID]])
                            {
                                nLocationOnOpenListID = nextLocationID;
                            }
                        }

                        // check if parent node has a higher F cost than one of its children, if so - sort it down 
                        if (currentLocationID != nLocationOnOpenListID)
                        {
                            //a smaller child is found, switch it 
                            nAStarTemporyID = m_nOpenList[currentLocationID];
                            m_nOpenList[currentLocationID] = m_nOpenList[nLocationOnOpenListID];
                            m_nOpenList[nLocationOnOpenListID] = nAStarTemporyID;
                        }
                        else {
                            break;
                        }
                    }

                    for (int j = nParentZ - 1; j <= (nParentZ + 1) ; j++)
                    {
                        for (int i = nParentX - 1; i <= (nParentX + 1); i++)
                        {

                            // Neighbour offsets are only -1, 0 or +1, so comparing against -1 and
                            // against the width and height is enough to stay inside the grid.
                            if (i != -1 && j != -1 && i != m_nGridWidthCount && j != m_nGridHeighCount)
                            {
                                if (m_nWhichList[i, j] != m_nOnClosedListIndex) // if not already on the closed list (processed)
                                {
                                    // The target cell is accepted even when it is not traversable.
                                    // This lets the search still end on it, and the result is
                                    // later turned into a partial path.
                                    if(IsTraversable(i, j, nAreaMask) || (i == nTargetX && j == nTargetZ))
                                    {
                                        nGridTraversableState = GridState.Traversable;

                                        //If the diagonal is blocked, it is treated as non traversable.
                                        if (i == nParentX - 1)
                                        {
                                            if (j == nParentZ - 1)
                                            {
                                                if (!IsTraversable(nParentX - 1, nParentZ, nAreaMask) || !IsTraversable(nParentX, nParentZ - 1, nAreaMask))
                                                    nGridTraversableState = GridState.Blocked;
                                            }
                                            else if (j == nParentZ + 1)
                                            {
                                                if (!IsTraversable(nParentX - 1, nParentZ, nAreaMask) || !IsTraversable(nParentX, nParentZ + 1, nAreaMask))
                                                    nGridTraversableState = GridState.Blocked;
                                            }
                                        }
                                        else if (i == nParentX + 1)
                                        {
                                            if (j == nParentZ - 1)
                                            {
                                                if (!IsTraversable(nParentX + 1, nParentZ, nAreaMask) || !IsTraversable(nParentX, nParentZ - 1, nAreaMask))
                                                    nGridTraversableState = GridState.Blocked;
                                            }
                                            else if (j == nParentZ + 1)
                                            {
                                                if (!IsTraversable(nParentX + 1, nParentZ, nAreaMask) || !IsTraversable(nParentX, nParentZ + 1, nAreaMask))
                                                    nGridTraversableState = GridState.Blocked;
                                            }
                                        }

                                        // If the diagonal is not cut
                                        if (nGridTraversableState == GridState.Traversable)
                                        {
                                            // A cell not yet on the open list gets the next id,
                                            // which is stored at the end of the heap and then
                                            // sifted up.
                                            if (m_nWhichList[i, j] != m_nOnOpenListIndex) // if not already on the open list
                                            {
                                                // Create a new open list ID
                                                nAStarOpenListID = nAStarOpenListID + 1;

                                                // next available array location
                                                nLocationOnOpenListID = nAStarLastValidOpenListIndex + 1;

                                                // Place the new open list item (actual data) on the end of the array
                                                m_nOpenList[nLocationOnOpenListID] = nAStarOpenListID;

                                                // record X and Y coord of the data
                                                m_nOpenX[nAStarOpenListID] = i;
                                                m_nOpenY[nAStarOpenListID] = j;

                                                // figure out the 'G' cost of this possible new open list item

                                                // Horizontal or vertical neighbor cost 10
                                                if (UnityEngine.Mathf.Abs(i - nParentX) == 1 && UnityEngine.Mathf.Abs(j - nParentZ) == 1)
                                                    nAddedGcost = 14;
                                                else
                                                    nAddedGcost = 10;

                                                m_nGcost[i, j] = m_nGcost[nParentX, nParentZ] + nAddedGcost;
                                                //rough heuristic value
                                                m_nHcost[m_nOpenList[nLocationOnOpenListID]] = 10 * (UnityEngine.Mathf.Abs(i - nTargetX) + UnityEngine.Mathf.Abs(j - nTargetZ));

                                                //F = G + H
                                                m_nFcost[m_nOpenList[nLocationOnOpenListID]] = m_nGcost[i, j] + m_nHcost[m_nOpenList[nLocationOnOpenListID]];

                                                m_nParentX[i, j] = nParentX;
                                                m_nParentY[i, j] = nParentZ;

                                                // Move the item up the open list while it's F cost is smaller than it's prospective parents (if parent is not on top)
                                                while (nLocationOnOpenListID != 1)
                                                {
                                                    if (m_nFcost[m_nOpenList[nLocationOnOpenListID]] <= m_nFcost[m_nOpenList[nLocationOnOpenListID / 2]])
                                                    {
                                                        //swap item for current parent
                                                        nAStarTemporyID = m_nOpenList[nLocationOnOpenListID / 2];
                                                        m_nOpenList[nLocationOnOpenListID / 2] = m_nOpenList[nLocationOnOpenListID];
                                                        m_nOpenList[nLocationOnOpenListID] = nAStarTemporyID;
                                                        nLocationOnOpenListID = nLocationOnOpenListID / 2;
                                                    }
                                                    else
                                                        break;
                                                }
                                                //increment the last valid index possition (new one was added)
                                                nAStarLastValidOpenListIndex = nAStarLastValidOpenListIndex + 1;  //number of open listitems
                                                // The cell is marked as open only after its heap
                                                // entry exists. This mark is what the membership
                                                // tests above and the goal test below read.
                                                m_nWhichList[i, j] = m_nOnOpenListIndex;
                                            }
                                            // If already on the open list
                                            else
                                            {
                                                //figure out current G cost
                                                if (UnityEngine.Mathf.Abs(i - nParentX) == 1 && UnityEngine.Mathf.Abs(j - nParentZ) == 1)
                                                    nAddedGcost = 14;
                                                else
                                                    nAddedGcost = 10;

                                                // The candidate G cost through this parent.
                                                nTempGcost = m_nGcost[nParentX, nParentZ] + nAddedGcost;

                                                //compare G cost with current G cost
                                                if (nTempGcost < m_nGcost[i, j])  
                                                {
                                                    //remember this new path for block/node ., this is better
                                                    m_nParentX[i, j] = nParentX;
                                                    m_nParentY[i, j] = nParentZ;

                                                    //update G cost
                                                    m_nGcost[i, j] = nTempGcost;

                                                    //Find the id number of the block we are examining to update
                                                    for (int LoopEqualValue = 1; LoopEqualValue <= nAStarLastValidOpenListIndex; LoopEqualValue++)
                                                    {
                                                        if (m_nOpenX[m_nOpenList[LoopEqualValue]] == i && m_nOpenY[m_nOpenList[LoopEqualValue]] == j)
                                                        {
                                                            // Update the Fcost of the examined block / node
                                                            m_nFcost[m_nOpenList[LoopEqualValue]] = m_nGcost[i, j] + m_nHcost[m_nOpenList[LoopEqualValue]];

                                                            nLocationOnOpenListID = LoopEqualValue;

                                                            // Move the item up the open list while it's F cost is smaller than it's prospective parents (if parent is not on top)
                                                            while (nLocationOnOpenListID != 1)// if not the top of the binary tree 
                                                            {
                                                                if (m_nFcost[m_nOpenList[nLocationOnOpenListID]] <= m_nFcost[m_nOpenList[nLocationOnOpenListID / 2]])
                                                                {//swap item for current parent
                                                                    nAStarTemporyID = m_nOpenList[nLocationOnOpenListID / 2];
                                                                    m_nOpenList[nLocationOnOpenListID / 2] = m_nOpenList[nLocationOnOpenListID];
                                                                    m_nOpenList[nLocationOnOpenListID] = nAStarTemporyID;
                                                                    nLocationOnOpenListID = nLocationOnOpenListID / 2;
                                                                }
                                                                else
                                                                    break;
                                                            }
                                                            break;
                                                        }
                                                    }
                                                }
                                            }

                                        }
                                    }
                                }

                            }
                        }//All neighbors considered in inner FOR loop
                    }


                }// (aStarLastValidOpenListIndex != 0)//if open list is not empty
                else //not found path
                {//if open list is empty        
                    nCalculatePathStatus = NavPathStatus.PathInvalid;
                    break;//break the searching while
                }

                // exit the search because we found the goal
                if (m_nWhichList[nTargetX, nTargetZ] == m_nOnOpenListIndex)
                {
                    nCalculatePathStatus = NavPathStatus.PathComplete;
                    break;//break the searching while
                }

                // When the count reaches nSearchDepth, the status is still PathInvalid. The
                // partial handling below then applies.
                m_nSearchDepthCounter++;
            } while (m_nSearchDepthCounter < nSearchDepth);
            //Complete path acquired?
            if (nCalculatePathStatus == NavPathStatus.PathComplete)
            {
                //目的地的地形不是可以通过的
                if (!IsTraversable(nTargetX, nTargetZ, nAreaMask))
                {
                    //是否存在近似的通行点
                    if (m_nThroughNearID > 1)
                    {
                        nTargetX = m_nThroughNearIndexX;
                        nTargetZ = m_nThroughNearIndexY;
                        nCalculatePathStatus = NavPathStatus.PathPartial;
                    }
                    else
                    {
                        nCalculatePathStatus = NavPathStatus.PathInvalid;
                    }
                }
            }
            else if (nCalculatePathStatus == NavPathStatus.PathInvalid && m_nThroughNearID > 1)
            {
                //使用近似的通行点
                nTargetX = m_nThroughNearIndexX;
                nTargetZ = m_nThroughNearIndexY;
                nCalculatePathStatus = NavPathStatus.PathPartial;
            }
            //确认正确的路径
            int nGoalHorizontalX = 0;
            int nGoalVerticalY = 0;
            int nGoalParentX = 0;
            

            if (nCalculatePathStatus != NavPathStatus.PathInvalid)
            {
                nGoalHorizontalX = nTargetX;
                nGoalVerticalY = nTargetZ;

               
                // The first walk only counts steps from the target back to the start cell. For
                // start→A→target, the count is 2.
                do
                {
                    //Look up the parent of the 
                    //current grid node and assign it as 
                    //the current grid node

                    nGoalParentX = m_nParentX[nGoalHorizontalX, nGoalVerticalY];
                    nGoalVerticalY = m_nParentY[nGoalHorizontalX, nGoalVerticalY];
                    nGoalHorizontalX = nGoalParentX;
                    m_nPathLength++;
                } while (nGoalHorizontalX != nStartX || nGoalVerticalY != nStartZ);

                nGoalHorizontalX = nTargetX;
                nGoalVerticalY = nTargetZ;
                //Since we started from the end, 
                //we need to work back in reverse order
                int z = m_nPathLength * 2;
                do
                {
                    z = z - 2;

                    m_nPathBank[z] = nGoalHorizontalX;
                    m_nPathBank[z + 1] = nGoalVerticalY;
                    nGoalParentX = m_nParentX[nGoalHorizontalX, nGoalVerticalY];
                    nGoalVerticalY = m_nParentY[nGoalHorizontalX, nGoalVerticalY];
                    nGoalHorizontalX = nGoalParentX;
                } while (nGoalHorizontalX != nStartX || nGoalVerticalY != nStartZ);
            }
            return nCalculatePathStatus;
        }

        /// <summary>
        /// 路径优化
        /// </summary>
        protected void SmoothPath(Vector3 startPos,Vector3 destPos,NavPath path,byte nAreaMask)
        {
            // Index 0 holds the exact start position. Indices 1 to m_nPathLength hold cell centres
            // with y = 0, in path order.
            m_nPathList.Clear();
            m_nPathList.Add(startPos);
            Vector3 tempPos = Vector3.zero;
            for (int i = 0; i < m_nPathLength; i++)
            {
                var nToX = m_nPathBank[i * 2];
                var nToZ = m_nPathBank[i * 2+1];
                tempPos.x = m_fGridSize * (nToX + 0.5f);
                tempPos.z = m_fGridSize * (nToZ + 0.5f);
                m_nPathList.Add(tempPos);
            }
            // A complete path ends at the exact destination rather than at the centre of its cell.
            // A partial path keeps the centre of the last cell it reached.
            if (path.Status == NavPathStatus.PathComplete)
            {
                m_nPathList[m_nPathLength] = destPos;
            }
            Vector3 checkSrc = startPos;
            Vector3 checkFdst = Vector3.zero;

            bool bOptimized = false;
            //平滑
            int nPointCount = m_nPathList.Count;
            // From each source point, every later point reachable along a straight line replaces
            // the waypoint appended last. The loop index then jumps there, so the last clear point
            // becomes the next source. Waypoints are appended to path.PathList, which the caller
            // cleared.
            for (int i = 0; i < nPointCount; i++)
            {
                //优化
                for (int j = i; j < nPointCount; j++)
                {
                    checkFdst = m_nPathList[j];
                    if (CanFindStraightPath(checkSrc.x, checkSrc.z, checkFdst.x, checkFdst.z,nAreaMask))
                    {
                        if (bOptimized)
                        {
                            path.PathList.RemoveAt(path.PathList.Count - 1);
                            path.PathList.Add(checkFdst);
                        }
                        else
                        {
                            path.PathList.Add(checkFdst);
                        }
                        i = j;
                        bOptimized = true;
                    }
                }
                checkSrc = m_nPathList[i];
                bOptimized = false;
            }
        }
        /// <summary>
		/// 获取当前找到的近似到达点
		/// </summary>
		/// <returns></returns>
		public Vector3 GetThroughNearPosition()
        {
            // Gives the lower corner of the best-reached cell (index × size) with y = 0, not its
            // centre. The value comes from whichever of CanFindStraightPath or the A* search ran
            // last.
            return new Vector3(m_nThroughNearIndexX * m_fGridSize,0,m_nThroughNearIndexY * m_fGridSize);
        }
        /// <summary>
		/// 判断是否可以直接寻路到目标点
		/// </summary>
		/// <param name="fStartX"></param>
		/// <param name="fStartZ"></param>
		/// <param name="fTargetX"></param>
		/// <param name="fTargetZ"></param>
		/// <returns></returns>
		public bool CanFindStraightPath(float fStartX, float fStartZ, float fTargetX, float fTargetZ,byte nAreaMask)
        {
            // Walks one cell per step along the axis with the larger difference, from the start
            // toward the target. It finds the other coordinate from the slope and truncates it. It
            // fails at the first cell that is not traversable. The start cell itself is never
            // tested.
            int nStartX = (int)(fStartX / m_fGridSize);
            int nStartZ= (int)(fStartZ / m_fGridSize);
            int nTargetX= (int)(fTargetX/ m_fGridSize);
            int nTargetZ = (int)(fTargetZ / m_fGridSize);
            // The best-reached cell is reset to the start even when the method returns false
            // below. It then advances to each cell that passes.
            m_nThroughNearIndexX = nStartX;
            m_nThroughNearIndexY = nStartZ;
            if (nStartX < 0 || nStartX >= m_nGridWidthCount || nStartZ < 0 || nStartZ >= m_nGridHeighCount)
            {
                return false;
            }
            if (nTargetX < 0 || nTargetX >= m_nGridWidthCount || nTargetZ < 0 || nTargetZ >= m_nGridHeighCount)
            {
                return false;
            }
            // Start and target in the same cell count as a straight path, without any
            // traversability check.
            if (nStartX == nTargetX && nStartZ == nTargetZ)
            {
                return true;
            }
            //x不变
            if (nStartX == nTargetX)
            {
                //从下往上搜索
                if (nStartZ > nTargetZ)
                {
                    for (int i = nStartZ - 1; i >= nTargetZ; i--)
                    {
                        if (!IsTraversable(nStartX, i, nAreaMask))
                        {
                            return false;
                        }
                        m_nThroughNearIndexX = nStartX;
                        m_nThroughNearIndexY = i;
                    }
                }
                else
                {
                    for (int i = nStartZ + 1; i <= nTargetZ; i++)
                    {
                        if (!IsTraversable(nStartX, i, nAreaMask))
                        {
                            return false;
                        }
                        m_nThroughNearIndexX = nStartX;
                        m_nThroughNearIndexY = i;
                    }
                }
            }
            //z不变
            else if (nStartZ == nTargetZ)
            {
                //从下往上搜索
                if (nStartX > nTargetX)
                {
                    for (int i = nStartX - 1; i >= nTargetX; i--)
                    {
                        if (!IsTraversable(i, nStartZ, nAreaMask))
                        {
                            return false;
                        }
                        m_nThroughNearIndexX = i;
                        m_nThroughNearIndexY = nStartZ;
                    }
                }
                else
                {
                    for (int i = nStartX + 1; i <= nTargetX; i++)
                    {
                        if (!IsTraversable(i, nStartZ, nAreaMask))
                        {
                            return false;
                        }
                        m_nThroughNearIndexX = i;
                        m_nThroughNearIndexY = nStartZ;
                    }
                }
            }
            //x轴方向的距离大于z轴方向
            else if (UnityEngine.Mathf.Abs(nStartX - nTargetX) > UnityEngine.Mathf.Abs(nStartZ - nTargetZ))
            {
                if (nStartX > nTargetX)
                {
                    //求斜率
                    float fK = (nTargetZ - nStartZ) * 1.0f / (nTargetX - nStartX);
                    for (int i = nStartX - 1; i >= nTargetX; i--)
                    {
                        int nValueZ = (int)(nStartZ + (i - nStartX) * fK);
                        if (!IsTraversable(i, nValueZ, nAreaMask))
                        {
                            return false;
                        }
                        m_nThroughNearIndexX = i;
                        m_nThroughNearIndexY = nValueZ;
                    }
                }
                else
                {
                    //求斜率
                    float fK = (nTargetZ - nStartZ) * 1.0f / (nTargetX - nStartX);
                    for (int i = nStartX + 1; i <= nTargetX; i++)
                    {
                        int nValueZ = (int)(nStartZ + (i - nStartX) * fK);
                        if (!IsTraversable(i, nValueZ, nAreaMask))
                        {
                            return false;
                        }
                        m_nThroughNearIndexX = i;
                        m_nThroughNearIndexY = nValueZ;
                    }
                }
            }
            else
            {
                //从下往上搜索
                if (nStartZ > nTargetZ)
                {
                    //求斜率
                    float fK = (nTargetX - nStartX) * 1.0f / (nTargetZ - nStartZ);
                    for (int i = nStartZ - 1; i >= nTargetZ; i--)
                    {
                        int nValueX = (int)(nStartX + (i - nStartZ) * fK);
                        if (!IsTraversable(nValueX, i, nAreaMask))
                        {
                            return false;
                        }
                        m_nThroughNearIndexX = nValueX;
                        m_nThroughNearIndexY = i;
                    }
                }
                else
                {
                    //求斜率
                    float fK = (nTargetX - nStartX) * 1.0f / (nTargetZ - nStartZ);
                    for (int i = nStartZ + 1; i <= nTargetZ; i++)
                    {
                        int nValueX = (int)(nStartX + (i - nStartZ) * fK);
                        if (!IsTraversable(nValueX, i, nAreaMask))
                        {
                            return false;
                        }
                        m_nThroughNearIndexX = nValueX;
                        m_nThroughNearIndexY = i;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// 将世界坐标转换成栅格坐标
        /// </summary>
        /// <param name="fWorldPosX"></param>
        /// <returns></returns>
        public int WorldToGridPosX(float fWorldPosX)
        {
            // Truncates toward zero, the same conversion used inline elsewhere. It does not check
            // whether the result lies inside the grid.
            return (int)(fWorldPosX / m_fGridSize);
        }
        /// <summary>
        /// 将右边转换成栅格坐标
        /// </summary>
        /// <param name="fWorldPosZ"></param>
        /// <returns></returns>
        public int WorldToGridPosY(float fWorldPosZ)
        {
            return (int)(fWorldPosZ / m_fGridSize);
        }
        /// <summary>
        /// 将栅格的索引转换成世界坐标
        /// </summary>
        /// <param name="nIndexX"></param>
        /// <param name="nIndexY"></param>
        /// <returns></returns>
        public Vector3 GridPosToWorldCenter(int nIndexX, int nIndexY)
        {
            // For cell (2,3) with size 0.5, the result is (1.25, 0, 1.75).
            return new Vector3((nIndexX + 0.5f) * m_fGridSize, 0, (nIndexY + 0.5f) * m_fGridSize);
        }
        /// <summary>
        /// 转换到开始没有经过放大的点
        /// </summary>
        /// <param name="worldPos"></param>
        /// <returns></returns>
        public  Vector3 ConvertWorldPos2GridPos(Vector3 worldPos)
        {
            // Positions outside the grid come back unchanged. Positions inside snap to their
            // cell's centre, with y taken from GetTerrainHeight.
            int nGridIndexX = (int)(worldPos.x / m_fGridSize);
            int nGridIndexZ = (int)(worldPos.z / m_fGridSize);
            if (nGridIndexX < 0 || nGridIndexX >= m_nGridWidthCount)
            {
                return worldPos;
            }
            if (nGridIndexZ < 0 || nGridIndexZ >= m_nGridHeighCount)
            {
                return worldPos;
            }
           
            Vector3 desirePos = Vector3.zero;
            desirePos.x = (nGridIndexX + 0.5f) * m_fGridSize;
            desirePos.z = (nGridIndexZ + 0.5f) * m_fGridSize;
            desirePos.y = GetTerrainHeight(desirePos);
            return desirePos;
        }
        /// <summary>
        /// 玩家带着攻击范围去查找，玩家会移动到一个可以攻击到目标的位置
        /// </summary>
        /// <param name="attackerGridIndexX">玩家当前所在的格子</param>
        /// <param name="targetPosition"></param>
        /// <param name="fAttackRange"></param>
        /// <param name="attackerDesirePos"></param>
        /// <returns></returns>
        public bool TryFindNearestWalkableGrid(Vector3 attackerPosition, int attackerGridIndexX, int attackerGridIndexY, Vector3 targetPosition, float fAttackRange, ref Vector3 attackerDesirePos)
        {
            // Uses the cell under attackerPosition. The attackerGridIndex parameters are used only
            // for the candidate scan below.
            int nGridPosX = (int)(attackerPosition.x / m_fGridSize);
            int nGridPosY = (int)(attackerPosition.z / m_fGridSize);
            //距离小于攻击距离，并且玩家所处位置可以移动
            if (NavPathUtility.XZDistance(attackerPosition, targetPosition) <= fAttackRange && GetDynamicBlock(nGridPosX, nGridPosY) <= 1)
            {
                attackerDesirePos = attackerPosition;
                return true;
            }
            //起始索引
            int nStartGridX = (int)((targetPosition.x - fAttackRange) / m_fGridSize);
            int nEndGridX = (int)((targetPosition.x + fAttackRange) /m_fGridSize);
            int nStartGridY = (int)((targetPosition.z - fAttackRange) / m_fGridSize); 
            int nEndGridY = (int)((targetPosition.z + fAttackRange)/m_fGridSize);
            m_CacheWalkablePosition.Clear();
            for (int j = nStartGridY; j <= nEndGridY; j++)
            {
                for (int i = nStartGridX; i <= nEndGridX; i++)
                {
                    if (i < 0 || i >= m_nGridWidthCount)
                    {
                        continue;
                    }
                    if (j < 0 || j >= m_nGridHeighCount)
                    {
                        continue;
                    }
                    Vector3 worldCenter = GridPosToWorldCenter(i, j);
                    // "&&" binds tighter than "||". A cell qualifies when it is the attacker's own
                    // recorded cell with a count of at most 1, or when it is not blocked.
                    if ((i == attackerGridIndexX && j == attackerGridIndexY) && GetDynamicBlock(i, j) <= 1 || !IsBlocked(i, j))
                    {
                        var diff = worldCenter - targetPosition;
                        diff.y = 0;
                        // Square corners lie outside the circle. With range 3 and a centre 4 units
                        // away, the point moves in along the same direction to 3 units from the
                        // target.
                        if (diff.magnitude> fAttackRange)
                        {
                            worldCenter = targetPosition + diff.normalized * fAttackRange;
                        }
                        m_CacheWalkablePosition.Add(worldCenter);
                    }
                }
            }
            int count = m_CacheWalkablePosition.Count;
            if (count <= 0)
            {
                return false;
            }
            // Picks the candidate nearest the attacker in x and z. On ties, the one scanned first
            // wins: lower row first, then lower column. When there are no candidates, false comes
            // back and attackerDesirePos is left as it was.
            attackerDesirePos = m_CacheWalkablePosition[0];
            float fTempDistance = NavPathUtility.XZDistance(attackerPosition, attackerDesirePos);
            for (int i = 1; i < count; i++)
            {
                Vector3 pos = m_CacheWalkablePosition[i];
                var tempDist = NavPathUtility.XZDistance(pos, attackerPosition);
                if (tempDist < fTempDistance)
                {
                    attackerDesirePos = pos;
                    fTempDistance = tempDist;
                }
            }
            return true;
        }

        /// <summary>
        /// Takes no bounds check. The index is row * width + column, and it fails before any grid
        /// has loaded.
        /// </summary>
        public GridNode GetGridNodeByIndex(int nIndex)
        {
            return m_GridDataArray[nIndex];
        }


        #region
        public string GetCurrentScene()
        {
            // Name of the scene SceneManager currently reports as active.
            return SceneManager.GetActiveScene().name;
        }
        public float GetTerrainHeight(Vector3 pos)
        {
            // Returns the same value for every position. ConvertWorldPos2GridPos uses it as the y
            // of the snapped point.
            return 0.05f;
        }
        #endregion
    }

}
