// Stand-in for the Spine runtime (namespace Spine): animation tracks whose time advances with Update; Apply raises
// a Complete each time a track's animation reaches its end (no events are keyed).
using System.Collections.Generic;

namespace Spine
{
    public class TrackEntry
    {
        internal TrackEntry(Animation animation, bool loop)
        {
            Animation = animation;
            Loop = loop;
        }

        public Animation Animation { get; }
        public bool Loop { get; }
        public float Time { get; set; }
        internal float LastTime = -1f;
        internal float Delay;
        internal TrackEntry Next;
    }

    public class AnimationState
    {
        // An animation the skeleton data does not hold (or any animation when a skeleton has no data) still plays,
        // for this many seconds.
        public const float DefaultDuration = 1f;

        public delegate void EventDelegate(AnimationState state, int trackIndex, Event e);
        public delegate void CompleteDelegate(AnimationState state, int trackIndex, int loopCount);

        readonly SkeletonData data;
        readonly List<TrackEntry> tracks = new List<TrackEntry>();

        public AnimationState(SkeletonData data) { this.data = data; }

        public event EventDelegate Event;
        public event CompleteDelegate Complete;

        public TrackEntry GetCurrent(int trackIndex)
        {
            return trackIndex < tracks.Count ? tracks[trackIndex] : null;
        }

        public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop)
        {
            var entry = new TrackEntry(Find(animationName), loop);
            SetCurrent(trackIndex, entry);
            return entry;
        }

        // A delay of 0 or less counts from the end of the entry queued before (plus the delay).
        public TrackEntry AddAnimation(int trackIndex, string animationName, bool loop, float delay)
        {
            var entry = new TrackEntry(Find(animationName), loop);
            var last = GetCurrent(trackIndex);
            if (last == null)
            {
                SetCurrent(trackIndex, entry);
                return entry;
            }
            while (last.Next != null)
                last = last.Next;
            last.Next = entry;
            entry.Delay = delay > 0f ? delay : last.Animation.Duration + delay;
            return entry;
        }

        public void ClearTrack(int trackIndex)
        {
            if (trackIndex < tracks.Count)
                tracks[trackIndex] = null;
        }

        public void Update(float delta)
        {
            for (int i = 0; i < tracks.Count; i++)
            {
                var entry = tracks[i];
                if (entry == null)
                    continue;
                entry.Time += delta;
                while (entry.Next != null && entry.Time >= entry.Next.Delay)
                {
                    var next = entry.Next;
                    next.Time = entry.Time - next.Delay;
                    tracks[i] = entry = next;
                }
            }
        }

        /// <summary>
        /// The skeleton argument is not used here, so no bones are posed, while Spine's Apply poses
        /// the skeleton from the current tracks.
        /// </summary>
        public void Apply(Skeleton skeleton)
        {
            for (int i = 0; i < tracks.Count; i++)
            {
                var entry = tracks[i];
                if (entry == null)
                    continue;
                float last = entry.LastTime, time = entry.Time, duration = entry.Animation.Duration;
                entry.LastTime = time;

                bool completed = entry.Loop && duration > 0f
                    ? (int)(time / duration) > (int)(System.Math.Max(last, 0f) / duration)
                    : last < duration && time >= duration;
                if (completed)
                    Complete?.Invoke(this, i, duration > 0f ? (int)(time / duration) : 1);
            }
        }

        Animation Find(string animationName)
        {
            // An unknown name gives a DefaultDuration animation here, while Spine's SetAnimation
            // and AddAnimation throw when the animation is not found.
            return data.FindAnimation(animationName) ?? new Animation(animationName, DefaultDuration);
        }

        void SetCurrent(int trackIndex, TrackEntry entry)
        {
            while (tracks.Count <= trackIndex)
                tracks.Add(null);
            tracks[trackIndex] = entry;
        }
    }
}
