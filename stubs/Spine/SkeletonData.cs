// Stand-in for the Spine runtime (namespace Spine): skeleton data (slots with their setup attachments, animations with
// their durations and event keys); nothing is posed or drawn.
using System;
using System.Collections.Generic;

namespace Spine
{
    public class ExposedList<T>
    {
        public T[] Items = new T[4];
        public int Count;

        public void Add(T item)
        {
            if (Count == Items.Length)
                Array.Resize(ref Items, Items.Length * 2);
            Items[Count++] = item;
        }
    }

    public class EventData
    {
        public EventData(string name) { Name = name; }
        public string Name { get; }
    }

    public class Event
    {
        public Event(EventData data, float time)
        {
            Data = data;
            Time = time;
        }

        public EventData Data { get; }
        public float Time { get; }
    }

    public class Animation
    {
        // Public field: callers read `animation.name`.
        public string name;
        internal readonly float Duration;
        internal readonly List<Event> Keys = new List<Event>();

        internal Animation(string name, float duration)
        {
            this.name = name;
            Duration = duration;
        }

        // Collects the events keyed in (lastTime, time]; a looping animation wraps both times into one cycle.
        // Bone and slot timelines are not modelled, so the pose itself is left alone.
        public void Apply(Skeleton skeleton, float lastTime, float time, bool loop, ExposedList<Event> events)
        {
            if (events == null)
                return;
            if (loop && Duration > 0f)
            {
                time %= Duration;
                if (lastTime > 0f)
                    lastTime %= Duration;
                if (lastTime > time)
                {
                    Collect(lastTime, Duration, events);
                    lastTime = -1f;
                }
            }
            Collect(lastTime, time, events);
        }

        void Collect(float after, float upTo, ExposedList<Event> events)
        {
            foreach (var key in Keys)
                if (key.Time > after && key.Time <= upTo)
                    events.Add(key);
        }
    }

    public class SkeletonData
    {
        public ExposedList<Animation> Animations { get; } = new ExposedList<Animation>();
        internal readonly List<KeyValuePair<string, string>> Slots = new List<KeyValuePair<string, string>>();

        public Animation FindAnimation(string animationName)
        {
            for (int i = 0; i < Animations.Count; i++)
                if (Animations.Items[i].name == animationName)
                    return Animations.Items[i];
            return null;
        }
    }

    public class AtlasPage
    {
        public object rendererObject;
    }

    public class AtlasRegion
    {
        public AtlasPage page;
    }

    public abstract class Attachment
    {
        protected Attachment(string name) { Name = name; }
        public string Name { get; }
    }

    public class RegionAttachment : Attachment
    {
        public RegionAttachment(string name) : base(name) { }
        public object RendererObject { get; set; }
    }

    public class MeshAttachment : Attachment
    {
        public MeshAttachment(string name) : base(name) { }
        public object RendererObject { get; set; }
    }

    public class SkinnedMeshAttachment : Attachment
    {
        public SkinnedMeshAttachment(string name) : base(name) { }
        public object RendererObject { get; set; }
    }

    public class Slot
    {
        public Attachment attachment;
    }

    public class Skeleton
    {
        public ExposedList<Slot> drawOrder = new ExposedList<Slot>();

        public Skeleton(SkeletonData data)
        {
            Data = data;
            foreach (var slot in data.Slots)
                drawOrder.Add(new Slot { attachment = slot.Value == null ? null : new RegionAttachment(slot.Value) });
        }

        public SkeletonData Data { get; }
        public float Time { get; private set; }

        public void Update(float delta) { Time += delta; }

        // No bones are modelled, so there is no world transform to compute.
        public void UpdateWorldTransform() { }
    }
}
