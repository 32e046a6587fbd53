// Stand-in for the Spine runtime types the hot-update bindings name (TrackEntry, AnimationState.TrackEntryDelegate): types only.
namespace Spine
{
    public class TrackEntry
    {
    }

    public class AnimationState
    {
        public delegate void TrackEntryDelegate(TrackEntry trackEntry);
    }
}
