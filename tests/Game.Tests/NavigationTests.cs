/*
 * Tests the grid navigation code. Each test writes a small binary grid into a temporary Resources
 * folder and loads it into the GridNavManager singleton. It then checks path finding, block
 * counts, nearest-cell searches and coordinate conversions against hand-traced results. The
 * constructor must run before any Load: it points UNITY_DATA_PATH at the temporary folder and
 * resets the engine and the managers. Dispose restores the environment and deletes the folder. A
 * few tests call NavPathUtility, GridNavDataProvider, NavModule and GridNode directly, with no
 * grid loaded.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using BELVOLOR;
using UnityEngine;
using Xunit;

public class NavigationTests : IDisposable
{
    const byte Walk = GridNode.FlagWalkable;
    /// <summary>
    /// A fresh GUID makes a separate folder for each test instance, so grid files from different
    /// tests never collide.
    /// </summary>
    readonly string m_Dir = Path.Combine(Path.GetTempPath(), "navtests_" + Guid.NewGuid().ToString("N"));
    /// <summary>
    /// Both environment values are captured when the instance is built, so Dispose can put back
    /// whatever the process had before the test changed them.
    /// </summary>
    readonly string m_OldData = Environment.GetEnvironmentVariable("UNITY_DATA_PATH");
    readonly string m_OldScene = Environment.GetEnvironmentVariable("UNITY_SCENE");
    /// <summary>
    /// Incremented by every Load, so two grids loaded in one test go to different file names
    /// (Grid0, Grid1, and so on).
    /// </summary>
    int m_nGrids;

    static GridNavManager Nav { get { return GridNavManager.Instance; } }

    /// <summary>
    /// The data path is set before the engine reset and ResourceManager initialization, so those
    /// steps run with the temporary folder already in place.
    /// </summary>
    public NavigationTests()
    {
        Directory.CreateDirectory(Path.Combine(m_Dir, "Resources"));
        Environment.SetEnvironmentVariable("UNITY_DATA_PATH", m_Dir);
        Engine.Reset();
        // Clears the singletons whose state a loaded grid or resource lookup could carry over from
        // an earlier test.
        TestState.ResetManagers(typeof(GridNavManager), typeof(GridNavDataProvider), typeof(ResourceManager), typeof(AssetBundleManager));
        ResourceManager.Instance.Initialize();
    }

    public void Dispose()
    {
        Environment.SetEnvironmentVariable("UNITY_DATA_PATH", m_OldData);
        Environment.SetEnvironmentVariable("UNITY_SCENE", m_OldScene);
        Engine.Reset();
        TestState.ResetManagers(typeof(GridNavManager));
        // The delete is recursive, so the Resources folder and every GridN.bytes written by Load
        // go with it.
        Directory.Delete(m_Dir, true);
    }

    // rows[0] is z = 0; '.' walkable, 'a' area 1 only, '#' static block; cell height = x + 10 z.
    void Load(float size, params string[] rows)
    {
        // Builds the file name from the counter, which increases before the grid is written.
        string name = "Grid" + (m_nGrids++);
        // Layout: float cell size, int width taken from rows[0], int height as the row count, then
        // per cell a flag byte and a float height, row by row from z = 0. For example, Load(2f,
        // ".#a", "...") writes width 3 and height 2, and cell (2,1) gets height 2 + 10*1 = 12.
        using (var w = new BinaryWriter(File.Create(Path.Combine(m_Dir, "Resources", name + ".bytes"))))
        {
            w.Write(size);
            w.Write(rows[0].Length);
            w.Write(rows.Length);
            for (int z = 0; z < rows.Length; z++)
            {
                for (int x = 0; x < rows[z].Length; x++)
                {
                    char c = rows[z][x];
                    // Any character other than '.' or 'a' becomes a static block.
                    w.Write(c == '.' ? Walk : c == 'a' ? GridNode.FlagWalkable_1 : GridNode.FlagStaticBlock);
                    w.Write(x + 10f * z);
                }
            }
        }
        // The asset path's file name matches the file just written;
        // Initialize_ReadsGridFromResources checks that this loads it.
        Nav.Initialize("Assets/Contents/Nav/" + name + ".bytes");
    }

    static Vector3 V(float x, float z) { return new Vector3(x, 0, z); }

    static void Near(Vector3 e, Vector3 a)
    {
        // The 1e-4 tolerance covers float rounding in cell-centre and interpolation maths while
        // still failing on any real offset.
        Assert.True((e - a).magnitude < 1e-4f, string.Format("expected ({0},{1},{2}) got ({3},{4},{5})", e.x, e.y, e.z, a.x, a.y, a.z));
    }

    static NavPath Calc(Vector3 from, Vector3 to, byte mask = Walk)
    {
        var path = new NavPath();
        // Passes Walk unless the caller asks for another mask.
        bool ok = Nav.CalculatePath(from, to, path, mask);
        // Every call also checks that the bool result is true exactly when the status is not
        // PathInvalid.
        Assert.Equal(path.Status != NavPathStatus.PathInvalid, ok);
        return path;
    }

    // Dynamic block counts of the whole grid, rows z = 0.. joined by '/'.
    static string Counts()
    {
        var rows = new List<string>();
        for (int z = 0; z < Nav.GridHeighCount; z++)
        {
            string row = "";
            for (int x = 0; x < Nav.GirdWidthCount; x++)
            {
                // Each count is appended as decimal digits with no separator, so the string reads
                // correctly only while every count is a single digit.
                row += Nav.GetDynamicBlock(x, z);
            }
            rows.Add(row);
        }
        return string.Join("/", rows.ToArray());
    }

    [Fact]
    public void Initialize_ReadsGridFromResources()
    {
        // Node index is z * width + x. Index 1 is cell (1,0), the '#', with height 1. Index 5 is
        // cell (2,1), with height 2 + 10 = 12.
        Load(2f, ".#a", "...");
        Assert.Equal(3, Nav.GirdWidthCount);
        Assert.Equal(2, Nav.GridHeighCount);
        Assert.Equal(2f, Nav.GridSize);
        Assert.Equal(6, Nav.GridNodeLength);
        Assert.True(Nav.GetGridNodeByIndex(1).IsStaticBlocked());
        Assert.Equal(1f, Nav.GetGridNodeByIndex(1).fHeight);
        Assert.Equal(GridNode.FlagWalkable_1, Nav.GetGridNodeByIndex(2).nFlag);
        Assert.Equal(12f, Nav.GetGridNodeByIndex(5).fHeight);
        // With cell size 2, (1,3) falls in cell (0,1), which is walkable, and (3,1) falls in cell
        // (1,0), which is static-blocked.
        Assert.True(Nav.IsTraversable(V(1f, 3f), Walk));
        Assert.False(Nav.IsTraversable(V(3f, 1f), Walk));
    }

    [Fact]
    public void Initialize_NullEmptyOrMissing_LeavesEveryQueryBlocked()
    {
        foreach (string path in new[] { null, "", "Assets/Contents/Nav/Missing.bytes" })
        {
            // Clears the singleton through reflection so each path starts with a manager that has
            // never loaded a grid.
            typeof(MMLib.MMSingleton<GridNavManager>).GetField("_instance", TestState.Any).SetValue(null, null);
            Nav.Initialize(path);
            Assert.Equal(0, Nav.GridNodeLength);
            Vector3 pos = V(0.5f, 0.5f);
            Assert.True(Nav.IsBlocked(pos));
            Assert.False(Nav.IsTraversable(pos));
            Assert.False(Nav.IsTraversable(pos, 255));
            Assert.True(Nav.IsStaticBlocked(0, 0));
            // With no grid every cell counts as off-grid, which reports int.MaxValue rather than a
            // count.
            Assert.Equal(int.MaxValue, Nav.GetDynamicBlock(0, 0));
            NavPath result = Calc(pos, V(1.5f, 0.5f), 255);
            Assert.Equal(NavPathStatus.PathInvalid, result.Status);
            Assert.Empty(result.PathList);
        }
    }

    [Fact]
    public void CalculatePath_StraightLineOrAStarEndingOnTarget()
    {
        Load(1f, ".....", "####.", ".....", ".####", ".....");
        // Row z = 0 is all walkable, so a direct line to a point in cell (4,0) is accepted. The
        // single path point is the exact target, not a cell centre.
        NavPath straight = Calc(V(0.5f, 0.5f), V(4.2f, 0.7f));
        Assert.Equal(NavPathStatus.PathStraight, straight.Status);
        Assert.Single(straight.PathList);
        Near(V(4.2f, 0.7f), straight.PathList[0]);

        // The winding path is longer than half the cell count.
        NavPath winding = Calc(V(0.5f, 0.5f), V(4.3f, 4.6f));
        Assert.Equal(NavPathStatus.PathComplete, winding.Status);
        Assert.True(winding.PathList.Count > 2);
        Near(V(4.3f, 4.6f), winding.PathList[winding.PathList.Count - 1]);
        // These two checks pin the route through the only gaps, cell (4,1) and cell (0,3).
        Assert.Contains(winding.PathList, p => p.z > 1f && p.z < 2f && p.x > 4f);
        Assert.Contains(winding.PathList, p => p.z > 3f && p.z < 4f && p.x < 1f);

        Load(1f, "...", "...");
        // A dynamic block on cell (1,0) forces a detour through row z = 1.
        Nav.AddBlock(V(1.5f, 0.5f));
        var all = new NavPath();
        // Uses the overload without a mask argument.
        Assert.True(Nav.CalculatePath(V(0.5f, 0.5f), V(2.5f, 0.5f), all));
        Assert.Equal(NavPathStatus.PathComplete, all.Status);
        Assert.Equal(2, all.PathList.Count);
        // The start cell is not in the list. The first point is the centre of cell (1,1), and the
        // last is the exact target, not a centre.
        Near(V(1.5f, 1.5f), all.PathList[0]);
        Near(V(2.5f, 0.5f), all.PathList[1]);
    }

    [Fact]
    public void CalculatePath_BlockedOrCutOffTargetGivesPartial_UnreachableOrOffGridInvalid()
    {
        Load(1f, "..#.#", "..###", ".....");
        // (2,0) is a static block, and (3,0) is walkable but walled in by (2,0), (4,0) and row z =
        // 1. Both give a partial path ending at the centre of (1,0), the last reachable cell next
        // to them.
        foreach (Vector3 target in new[] { V(2.5f, 0.5f), V(3.5f, 0.5f) })
        {
            NavPath partial = Calc(V(0.5f, 0.5f), target);
            Assert.Equal(NavPathStatus.PathPartial, partial.Status);
            Near(V(1.5f, 0.5f), partial.PathList[partial.PathList.Count - 1]);
            Near(V(1f, 0f), Nav.GetThroughNearPosition());
        }
        // The three cases are: a start inside the walled-in cell, a start off the grid at x =
        // -1.5, and a target at z = 3.5 in a grid three rows high.
        foreach (Vector3[] ends in new[] { new[] { V(3.5f, 0.5f), V(0.5f, 0.5f) }, new[] { V(-1.5f, 0.5f), V(0.5f, 0.5f) }, new[] { V(0.5f, 0.5f), V(0.5f, 3.5f) } })
        {
            var path = new NavPath();
            // Seeding the list shows that a failed call empties a list that already had points.
            path.PathList.Add(Vector3.one);
            Assert.False(Nav.CalculatePath(ends[0], ends[1], path, Walk));
            Assert.Equal(NavPathStatus.PathInvalid, path.Status);
            Assert.Empty(path.PathList);
        }
    }

    [Fact]
    public void CalculatePath_NoDiagonalPastBlockedSides_AreaMasksSelectCells()
    {
        Load(1f, "..#.", "##..");
        // Reaching (3,0) needs the diagonal step from (1,0) to (2,1), which passes between blocked
        // (2,0) and (1,1). That step is refused, so the path stops at (1,0).
        NavPath squeezed = Calc(V(0.5f, 0.5f), V(3.5f, 0.5f));
        Assert.Equal(NavPathStatus.PathPartial, squeezed.Status);
        Near(V(1.5f, 0.5f), squeezed.PathList[squeezed.PathList.Count - 1]);

        // Cell (2,0) carries only FlagWalkable_1. With the Walk mask the path must go round
        // through row z = 1, and with both bits it can go straight.
        Load(1f, "..a..", ".....");
        Assert.False(Nav.IsTraversable(V(2.5f, 0.5f), Walk));
        Assert.True(Nav.IsTraversable(V(2.5f, 0.5f), GridNode.FlagWalkable_1));
        NavPath around = Calc(V(0.5f, 0.5f), V(4.5f, 0.5f));
        Assert.Equal(NavPathStatus.PathComplete, around.Status);
        Assert.Contains(around.PathList, p => p.z > 1f);
        Assert.Equal(NavPathStatus.PathStraight, Calc(V(0.5f, 0.5f), V(4.5f, 0.5f), Walk | GridNode.FlagWalkable_1).Status);
    }

    [Fact]
    public void NavModule_CalculatesKeepsAndResetsItsPath()
    {
        Load(1f, "...", "#..", "...");
        var module = new NavModule();
        Assert.False(module.HasNavPath());
        // Cell (0,1) is blocked, so the path from (0,0) to (0,2) must step through column x = 1.
        Assert.True(module.CalculatePathByGrid(V(0.5f, 0.5f), V(0.5f, 2.5f), Walk));
        Assert.True(module.HasNavPath());
        List<Vector3> list = module.Path.PathList;
        Near(V(0.5f, 2.5f), list[list.Count - 1]);
        module.ResetNavPath();
        // The reset empties the same list instance in place rather than allocating a new one.
        Assert.Same(list, module.Path.PathList);
        Assert.Empty(list);
        Assert.Equal(NavPathStatus.PathInvalid, module.Path.Status);
        Assert.False(module.HasNavPath());
        Assert.False(module.CalculatePathByGrid(V(0.5f, 0.5f), V(9.5f, 0.5f), Walk));
    }

    [Fact]
    public void Blocks_ByPositionAndQueries()
    {
        Load(2f, "..", ".#");
        // With cell size 2, both (1,1) and (1.9,0.2) map to cell (0,0), and (9,1) is off the grid
        // and ignored. This gives "20/00".
        Nav.AddBlock(V(1f, 1f));
        Nav.AddBlock(V(1.9f, 0.2f));
        Nav.AddBlock(V(9f, 1f));
        Assert.Equal("20/00", Counts());
        Assert.True(Nav.IsBlocked(V(1f, 1f)));
        Assert.False(Nav.IsTraversable(V(1f, 1f)));
        Assert.False(Nav.IsTraversable(V(1f, 1f), Walk));
        Assert.False(Nav.IsStaticBlocked(0, 0));
        Nav.ReleaseBlock(V(1f, 1f));
        Assert.True(Nav.IsBlocked(V(1f, 1f)));
        // Three releases against two adds leave the count at 0, so a release at zero does not go
        // negative.
        Nav.ReleaseBlock(V(1f, 1f));
        Nav.ReleaseBlock(V(1f, 1f));
        Assert.Equal("00/00", Counts());
        Assert.False(Nav.IsBlocked(V(1f, 1f)));
        Assert.True(Nav.IsTraversable(V(1f, 1f)));
        Assert.True(Nav.IsBlocked(V(3f, 3f)));
        Assert.True(Nav.IsStaticBlocked(1, 1));
        // Off-grid cells report blocked, report static-blocked, and return int.MaxValue as their
        // dynamic count.
        Assert.True(Nav.IsBlocked(-1, 0));
        Assert.True(Nav.IsStaticBlocked(0, 2));
        Assert.Equal(int.MaxValue, Nav.GetDynamicBlock(2, 0));
    }

    [Fact]
    public void Blocks_SizedFootprintsMoveAndRelease()
    {
        Load(1f, ".....", ".....", ".....", ".....", ".....");
        int x1 = -1, y1 = -1, x2 = -1, y2 = -1, x3 = -1, y3 = -1;
        // The ref pair records the cell where a sized block was placed. A repeat AddBlock with the
        // same pair and position adds nothing.
        Nav.AddBlock(V(2.5f, 2.5f), ref x1, ref y1, 1);
        Assert.Equal("00000/00000/00100/00000/00000", Counts());
        Nav.AddBlock(V(2.5f, 2.5f), ref x1, ref y1, 1);
        Assert.Equal("00000/00000/00100/00000/00000", Counts());
        Nav.AddBlock(V(2.5f, 2.5f), ref x3, ref y3, 3);
        // Size 3 covers the 3x3 square centred on cell (2,2). The centre cell shows 2 because the
        // size-1 block is still there.
        Assert.Equal("00000/01110/01210/01110/00000", Counts());
        Nav.ReleaseBlock(ref x3, ref y3, 3);
        Assert.Equal(-1, x3);
        Assert.Equal(-1, y3);
        // A size-3 block at cell (0,4) is clipped at the grid edge and covers only x 0..1, z 3..4.
        Nav.AddBlock(V(0.5f, 4.5f), ref x3, ref y3, 3);
        Nav.AddBlock(V(2.5f, 2.5f), ref x2, ref y2, 2);
        // Size 2 at cell (2,2) covers x 1..2 and z 1..2, so an even footprint reaches toward lower
        // indices.
        Assert.Equal("00000/01100/01200/11000/11000", Counts());
        Assert.Equal(2, x2);
        Assert.Equal(2, y2);
        // RefreshBlock moves the size-2 footprint to cell (3,2), now covering x 2..3 and z 1..2,
        // and updates the recorded x to 3.
        Nav.RefreshBlock(V(3.5f, 2.5f), ref x2, ref y2, 2);
        Assert.Equal("00000/00110/00210/11000/11000", Counts());
        Assert.Equal(3, x2);
        Nav.ReleaseBlock(ref x2, ref y2, 2);
        // The second release finds the pair already at -1 and changes nothing. Only the first
        // size-1 block is left at the end.
        Nav.ReleaseBlock(ref x2, ref y2, 2);
        Nav.ReleaseBlock(ref x3, ref y3, 3);
        Assert.Equal("00000/00000/00100/00000/00000", Counts());
        // A size of 0 places nothing and leaves the pair at -1.
        Nav.AddBlock(V(2.5f, 2.5f), ref x2, ref y2, 0);
        Assert.Equal(-1, x2);
    }

    [Fact]
    public void IsBlocked_UnitAware_DiscountsOwnCount()
    {
        Load(1f, "...", ".#.", "...");
        int x = -1, y = -1, big = -1, bigY = -1;
        Vector3 pos = V(0.5f, 0.5f);
        Nav.AddBlock(pos, ref x, ref y, 1);
        Assert.True(Nav.IsBlocked(pos));
        // Passing the unit's own recorded cell subtracts its own contribution, so a cell holding
        // only that unit reads as free. Size 0 does the same.
        Assert.False(Nav.IsBlocked(pos, ref x, ref y, 1));
        Assert.False(Nav.IsBlocked(pos, ref x, ref y, 0));
        int other = -1, otherY = -1;
        Assert.True(Nav.IsBlocked(pos, ref other, ref otherY, 1));
        // A 3-cell unit counts only its own footprint's cells; placed away or not yet placed.
        Assert.True(Nav.IsBlocked(pos, ref big, ref bigY, 3));
        int bx = -1, by = -1;
        Nav.AddBlock(V(2.5f, 2.5f), ref bx, ref by, 3);
        Assert.True(Nav.IsBlocked(pos, ref bx, ref by, 3));
        // The size-3 unit at (2,2) covers cell (2,1), so that cell's only count is discounted.
        // Cell (0,0) lies outside the footprint, so its count still blocks.
        Assert.False(Nav.IsBlocked(V(2.5f, 1.5f), ref bx, ref by, 3));
        Nav.AddBlock(pos);
        // A plain positional block on top raises the count to 2, so it stays blocked even after
        // the unit's own 1 is discounted.
        Assert.True(Nav.IsBlocked(pos, ref x, ref y, 1));
        // The unplaced big unit sees cell (2,0) with count 0, and cell (1,1) is static. The static
        // block is never discounted.
        Assert.False(Nav.IsBlocked(V(2.5f, 0.5f), ref big, ref bigY, 3));
        Assert.True(Nav.IsBlocked(pos, ref big, ref bigY, 3));
        Assert.True(Nav.IsBlocked(V(1.5f, 1.5f), ref big, ref bigY, 3));
        Assert.True(Nav.IsBlocked(V(7.5f, 0.5f), ref big, ref bigY, 1));
    }

    [Fact]
    public void FindNearestWalkableGrid_TargetOrRingCellOrUnchanged()
    {
        Load(1f, "#.#", "###", "##.");
        // A walkable start is returned unchanged, height included.
        Near(new Vector3(1.2f, 7f, 0.7f), Nav.FindNearestWalkableGrid(new Vector3(1.2f, 7f, 0.7f), Walk));
        // Cell (1,1) is blocked. The result is the centre of walkable neighbour (1,0), and the
        // input y of 7 is kept.
        Near(new Vector3(1.5f, 7f, 0.5f), Nav.FindNearestWalkableGrid(new Vector3(1.5f, 7f, 1.5f), Walk));
        // With a search range of 1, none of the neighbours of (0,2) is walkable, since (2,2) is
        // two cells away. The input comes back unchanged.
        Near(new Vector3(0.5f, 7f, 2.5f), Nav.FindNearestWalkableGrid(new Vector3(0.5f, 7f, 2.5f), Walk, 1));
    }

    [Fact]
    public void TryFindNearestWalkableGrid_StaysOrMovesWithinRange()
    {
        Load(1f, ".....", ".....", ".....", ".....", ".....");
        Vector3 target = V(4.5f, 4.5f);
        Vector3 desire = Vector3.zero;
        // The current cell (4,3) is 1 from the target, within 1.5, so the unit stays put.
        Assert.True(Nav.TryFindNearestWalkableGrid(V(4.5f, 3.5f), 4, 3, target, 1.5f, ref desire));
        Near(V(4.5f, 3.5f), desire);
        Assert.True(Nav.TryFindNearestWalkableGrid(V(0.5f, 0.5f), 0, 0, target, 1.5f, ref desire));
        // The centre of (3,3) is about 1.414 from the target, inside 1.5.
        Near(V(3.5f, 3.5f), desire);
        Assert.True(Nav.TryFindNearestWalkableGrid(V(0.5f, 0.5f), 0, 0, target, 1.2f, ref desire));
        // With range 1.2 the result is not a cell centre. It is the point 1.2 from the target
        // along the diagonal toward the start, with d about 0.8485 on each axis.
        float d = 1.2f / (float)Math.Sqrt(2);
        Near(V(4.5f - d, 4.5f - d), desire);

        int x = -1, y = -1;
        Nav.AddBlock(V(4.5f, 3.5f), ref x, ref y, 1);
        // The unit's own block plus a positional one leave cell (4,3) with count 2, so it counts
        // as blocked even for its owner and the unit moves to (3,3).
        Nav.AddBlock(V(4.5f, 3.5f));
        Assert.True(Nav.TryFindNearestWalkableGrid(V(4.5f, 3.5f), 4, 3, target, 1.5f, ref desire));
        Near(V(3.5f, 3.5f), desire);
        Nav.AddBlock(target);
        desire = Vector3.one;
        // With the target blocked and a range of 0.4, the search fails and desire keeps its
        // previous value.
        Assert.False(Nav.TryFindNearestWalkableGrid(V(0.5f, 0.5f), 0, 0, target, 0.4f, ref desire));
        Near(Vector3.one, desire);
    }

    [Fact]
    public void Conversions_GridAndWorldPositionsAndScene()
    {
        Environment.SetEnvironmentVariable("UNITY_SCENE", "NavScene");
        // The scene variable is set before the engine reset and before Load, the order in which
        // GetCurrentScene then returns it.
        Engine.Reset();
        Load(2f, "...", "...");
        // With cell size 2, x = 5 gives cell 2 and z = 3.9 gives cell 1. The centre of (2,1) is
        // (5,3).
        Assert.Equal(2, Nav.WorldToGridPosX(5f));
        Assert.Equal(1, Nav.WorldToGridPosY(3.9f));
        Near(V(5f, 3f), Nav.GridPosToWorldCenter(2, 1));
        // x and z snap to the cell centre, and y is replaced by the asserted 0.05.
        Near(new Vector3(5f, 0.05f, 3f), Nav.ConvertWorldPos2GridPos(new Vector3(5.2f, 9f, 3.1f)));
        // x = 7 maps to cell 3, outside a width of 3, so the point comes back unchanged.
        Near(new Vector3(7f, 9f, 1f), Nav.ConvertWorldPos2GridPos(new Vector3(7f, 9f, 1f)));
        Assert.Equal("NavScene", Nav.GetCurrentScene());
    }

    [Fact]
    public void NavPathUtility_SmoothSimpleAndXZDistance()
    {
        var path = new List<Vector3> { V(0, 0), V(2.5f, 0), V(5f, 0) };
        // Smoothing the three points adds points between them: six in all, with 1.25 halfway along
        // the first segment and the original points kept at indices 0, 2 and 5.
        List<Vector3> smooth = NavPathUtility.SmoothSimple(path, 1f);
        Assert.Equal(6, smooth.Count);
        Near(V(0, 0), smooth[0]);
        Near(V(1.25f, 0), smooth[1]);
        Near(V(2.5f, 0), smooth[2]);
        Near(V(5f, 0), smooth[5]);
        var single = new List<Vector3> { Vector3.one };
        // A one-point list is returned as the same instance.
        Assert.Same(single, NavPathUtility.SmoothSimple(single, 1f));
        // y is ignored: sqrt(3*3 + 4*4) = 5.
        Assert.Equal(5f, NavPathUtility.XZDistance(new Vector3(0, 5, 0), new Vector3(3, -2, 4)), 4);
    }

    [Fact]
    public void GridNavDataProvider_FirstAddWins()
    {
        byte[] first = { 1 }, second = { 2 };
        GridNavDataProvider.Instance.AddData("Nav/A", first);
        // A second add under the same key is ignored, and the first array stays stored.
        GridNavDataProvider.Instance.AddData("Nav/A", second);
        Assert.Same(first, GridNavDataProvider.Instance.GetInfoTemplate("Nav/A").Datas);
        Assert.True(GridNavDataProvider.Instance.Contains("Nav/A"));
        Assert.False(GridNavDataProvider.Instance.Contains("Nav/B"));
        Assert.Null(GridNavDataProvider.Instance.GetInfoTemplate("Nav/B"));
    }

    [Fact]
    public void GridNode_FlagsAndBlockCounts()
    {
        var node = new GridNode();
        node.EnableFlag(GridNode.FlagWalkable | GridNode.FlagWalkable_1);
        // Walkable | Walkable_1 sets bits 0x06.
        Assert.Equal(0x06, node.nFlag);
        // IsEnable returns true when any bit of the mask is set: Walkable_1 is set, Walkable_3 is
        // not.
        Assert.True(node.IsEnable(GridNode.FlagWalkable_1 | GridNode.FlagWalkable_3));
        node.DisableFlag(GridNode.FlagWalkable);
        Assert.False(node.IsEnable(GridNode.FlagWalkable));
        Assert.False(node.IsBlocked());
        for (int i = 0; i < 200; i++)
        {
            node.AddBlock();
        }
        // Two hundred adds stop at 128.
        Assert.Equal(128, node.GetDynamicBlock());
        for (int i = 0; i < 130; i++)
        {
            node.ReleaseBlock();
        }
        // One hundred thirty releases stop at 0.
        Assert.Equal(0, node.GetDynamicBlock());
        Assert.False(node.IsDynamicBlocked());
        node.EnableFlag(GridNode.FlagStaticBlock);
        Assert.True(node.IsStaticBlocked());
        Assert.True(node.IsBlocked());
    }
}
