/*
 * Path query results and grid cell passability for navigation code.
 */
namespace BELVOLOR
{
    public enum NavPathStatus
    {
        PathInvalid,
        PathStraight,
        PathComplete,
        PathPartial,
    }

    public enum GridState
    {
        Blocked,
        Traversable,
    }
}
