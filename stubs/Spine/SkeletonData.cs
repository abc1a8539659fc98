// Stand-in for the Spine runtime (namespace Spine): skeleton data read from a skeleton's JSON export (slots with
// their setup attachments, animations with their durations and event keys); nothing is posed or drawn.
using System;
using System.Collections.Generic;
using System.Text.Json;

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
        internal readonly List<EventData> Events = new List<EventData>();
        internal readonly List<KeyValuePair<string, string>> Slots = new List<KeyValuePair<string, string>>();

        public Animation FindAnimation(string animationName)
        {
            for (int i = 0; i < Animations.Count; i++)
                if (Animations.Items[i].name == animationName)
                    return Animations.Items[i];
            return null;
        }

        internal EventData FindOrAddEvent(string eventName)
        {
            var data = Events.Find(e => e.Name == eventName);
            if (data == null)
                Events.Add(data = new EventData(eventName));
            return data;
        }

        // Reads the parts of a Spine JSON export that the game reaches: "slots" (name, setup "attachment"),
        // "events" and "animations". An animation lasts until its last keyed "time" anywhere inside it;
        // its "events" keys become the events AnimationState raises.
        internal static SkeletonData ReadJson(string json)
        {
            var data = new SkeletonData();
            using var document = JsonDocument.Parse(json);
            var root = document.RootElement;
            if (root.TryGetProperty("slots", out var slots))
            {
                foreach (var slot in slots.EnumerateArray())
                {
                    string attachment = slot.TryGetProperty("attachment", out var a) ? a.GetString() : null;
                    data.Slots.Add(new KeyValuePair<string, string>(slot.GetProperty("name").GetString(), attachment));
                }
            }
            if (root.TryGetProperty("events", out var events))
                foreach (var e in events.EnumerateObject())
                    data.FindOrAddEvent(e.Name);
            if (root.TryGetProperty("animations", out var animations))
            {
                foreach (var entry in animations.EnumerateObject())
                {
                    var animation = new Animation(entry.Name, LastKeyTime(entry.Value));
                    if (entry.Value.TryGetProperty("events", out var keys))
                    {
                        foreach (var key in keys.EnumerateArray())
                        {
                            float time = key.TryGetProperty("time", out var t) ? t.GetSingle() : 0f;
                            animation.Keys.Add(new Event(data.FindOrAddEvent(key.GetProperty("name").GetString()), time));
                        }
                    }
                    data.Animations.Add(animation);
                }
            }
            return data;
        }

        static float LastKeyTime(JsonElement element)
        {
            float last = 0f;
            if (element.ValueKind == JsonValueKind.Object)
            {
                foreach (var property in element.EnumerateObject())
                {
                    if (property.Name == "time" && property.Value.ValueKind == JsonValueKind.Number)
                        last = Math.Max(last, property.Value.GetSingle());
                    else
                        last = Math.Max(last, LastKeyTime(property.Value));
                }
            }
            else if (element.ValueKind == JsonValueKind.Array)
            {
                foreach (var item in element.EnumerateArray())
                    last = Math.Max(last, LastKeyTime(item));
            }
            return last;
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
