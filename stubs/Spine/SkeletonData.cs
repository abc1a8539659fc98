// Stand-in for the Spine runtime (namespace Spine): skeleton data with no slots and no animations of its own; nothing
// is posed or drawn.
using System;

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

        internal Animation(string name, float duration)
        {
            this.name = name;
            Duration = duration;
        }

        // No timelines are modelled (bones, slots or event keys), so the pose is left alone and no event is collected.
        public void Apply(Skeleton skeleton, float lastTime, float time, bool loop, ExposedList<Event> events)
        {
        }
    }

    public class SkeletonData
    {
        public ExposedList<Animation> Animations { get; } = new ExposedList<Animation>();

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
        }

        public SkeletonData Data { get; }
        public float Time { get; private set; }

        public void Update(float delta) { Time += delta; }

        // No bones are modelled, so there is no world transform to compute.
        public void UpdateWorldTransform() { }
    }
}
