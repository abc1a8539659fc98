// Stand-in for the Unity engine (UnityEngine): Animator (parameters and current state kept, no controller graph runs),
// state machine behaviours, animation clips, AnimationCurve (Hermite keys) and Gradient.
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    public enum AnimatorUpdateMode { Normal = 0, AnimatePhysics = 1, UnscaledTime = 2 }

    public enum AnimatorControllerParameterType { Float = 1, Int = 3, Bool = 4, Trigger = 9 }

    public class AnimatorControllerParameter
    {
        public string name { get; set; }
        public AnimatorControllerParameterType type { get; set; }
    }

    public class AnimationClip : Object
    {
        // Set by whoever builds the scene (no clip data exists here).
        public float length { get; set; }
    }

    public class RuntimeAnimatorController : Object
    {
        public AnimationClip[] animationClips { get; set; } = new AnimationClip[0];
    }

    public struct AnimatorStateInfo
    {
        readonly string m_Name;
        internal AnimatorStateInfo(string name, float length) { m_Name = name ?? ""; this.length = length; }

        public float length { get; }
        public float speed => 1f;
        public float speedMultiplier => 1f;

        // Matches the state's own name or its full path "Base Layer.<name>".
        public bool IsName(string name) => name == m_Name || name == "Base Layer." + m_Name;
    }

    public abstract class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
    }

    public class Animator : Behaviour
    {
        // Not readonly: Instantiate copies them into the clone.
        List<AnimatorControllerParameter> m_Parameters = new List<AnimatorControllerParameter>();
        Dictionary<string, float> m_Floats = new Dictionary<string, float>();
        Dictionary<string, int> m_Ints = new Dictionary<string, int>();
        Dictionary<string, bool> m_Bools = new Dictionary<string, bool>();
        List<KeyValuePair<string, StateMachineBehaviour>> m_Behaviours = new List<KeyValuePair<string, StateMachineBehaviour>>();
        string m_State = "";

        public float speed { get; set; } = 1f;
        public AnimatorUpdateMode updateMode { get; set; }
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }

        public AnimatorControllerParameter[] parameters => m_Parameters.ToArray();
        public int parameterCount => m_Parameters.Count;

        // Initialised while its object is active and it is enabled (no controller asset is needed here).
        public bool isInitialized => isActiveAndEnabled;

        // Stand-in: declares a controller parameter (what the controller asset would hold). Setting an unknown
        // name also declares it, with the type of the setter, since no controller asset exists here.
        public void AddParameter(string name, AnimatorControllerParameterType type)
        {
            if (m_Parameters.Exists(p => p.name == name)) return;
            m_Parameters.Add(new AnimatorControllerParameter { name = name, type = type });
        }

        // Stand-in: attaches a state machine behaviour to a state, entered and left through Play.
        public void AddBehaviour(string stateName, StateMachineBehaviour behaviour)
            => m_Behaviours.Add(new KeyValuePair<string, StateMachineBehaviour>(stateName, behaviour));

        // Switches the current state: the behaviours of the state left get OnStateExit, those of the new one OnStateEnter.
        public void Play(string stateName)
        {
            AnimatorStateInfo old = GetCurrentAnimatorStateInfo(0);
            string oldName = m_State;
            m_State = stateName ?? "";
            foreach (var kv in m_Behaviours.ToArray())
                if (kv.Key == oldName) kv.Value.OnStateExit(this, old, 0);
            AnimatorStateInfo now = GetCurrentAnimatorStateInfo(0);
            foreach (var kv in m_Behaviours.ToArray())
                if (kv.Key == m_State) kv.Value.OnStateEnter(this, now, 0);
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            float length = 0f;
            if (runtimeAnimatorController != null)
                foreach (AnimationClip clip in runtimeAnimatorController.animationClips)
                    if (clip != null && clip.name == m_State) length = clip.length;
            return new AnimatorStateInfo(m_State, length);
        }

        public bool IsInTransition(int layerIndex) => false;

        public void Update(float deltaTime) { }

        public void SetFloat(string name, float value) { AddParameter(name, AnimatorControllerParameterType.Float); m_Floats[name] = value; }
        public float GetFloat(string name) => m_Floats.TryGetValue(name, out float v) ? v : 0f;
        public void SetInteger(string name, int value) { AddParameter(name, AnimatorControllerParameterType.Int); m_Ints[name] = value; }
        public int GetInteger(string name) => m_Ints.TryGetValue(name, out int v) ? v : 0;
        public void SetBool(string name, bool value) { AddParameter(name, AnimatorControllerParameterType.Bool); m_Bools[name] = value; }
        public bool GetBool(string name) => m_Bools.TryGetValue(name, out bool v) && v;

        // A trigger stays set until reset (no transition consumes it here); GetBool reads it.
        public void SetTrigger(string name) { AddParameter(name, AnimatorControllerParameterType.Trigger); m_Bools[name] = true; }
        public void ResetTrigger(string name) { AddParameter(name, AnimatorControllerParameterType.Trigger); m_Bools[name] = false; }

        // CRC-32 of the UTF-8 name, as names are hashed for animator states and parameters.
        public static int StringToHash(string name)
        {
            uint crc = 0xFFFFFFFFu;
            foreach (byte b in Encoding.UTF8.GetBytes(name ?? ""))
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
            }
            return unchecked((int)~crc);
        }
    }

    [Serializable]
    public struct Keyframe
    {
        public float time, value, inTangent, outTangent;
        public Keyframe(float time, float value) { this.time = time; this.value = value; inTangent = 0f; outTangent = 0f; }
        public Keyframe(float time, float value, float inTangent, float outTangent) { this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent; }
    }

    [Serializable]
    public class AnimationCurve
    {
        Keyframe[] m_Keys = new Keyframe[0];

        public AnimationCurve() { }
        public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

        public Keyframe[] keys
        {
            get => (Keyframe[])m_Keys.Clone();
            set { m_Keys = value == null ? new Keyframe[0] : (Keyframe[])value.Clone(); Array.Sort(m_Keys, (a, b) => a.time.CompareTo(b.time)); }
        }

        public int length => m_Keys.Length;

        // Cubic Hermite between the two keys around time, from their values and tangents; clamped outside the keys.
        public float Evaluate(float time)
        {
            if (m_Keys.Length == 0) return 0f;
            if (time <= m_Keys[0].time) return m_Keys[0].value;
            Keyframe last = m_Keys[m_Keys.Length - 1];
            if (time >= last.time) return last.value;
            int i = 1;
            while (m_Keys[i].time < time) i++;
            Keyframe a = m_Keys[i - 1], b = m_Keys[i];
            float dt = b.time - a.time;
            if (dt <= 0f) return b.value;
            if (float.IsInfinity(a.outTangent) || float.IsInfinity(b.inTangent)) return a.value;
            float t = (time - a.time) / dt, t2 = t * t, t3 = t2 * t;
            return (2f * t3 - 3f * t2 + 1f) * a.value + (t3 - 2f * t2 + t) * dt * a.outTangent
                 + (-2f * t3 + 3f * t2) * b.value + (t3 - t2) * dt * b.inTangent;
        }
    }

    [Serializable]
    public struct GradientColorKey
    {
        public Color color;
        public float time;
        public GradientColorKey(Color col, float time) { color = col; this.time = time; }
    }

    [Serializable]
    public struct GradientAlphaKey
    {
        public float alpha;
        public float time;
        public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
    }

    [Serializable]
    public class Gradient
    {
        GradientColorKey[] m_ColorKeys = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        GradientAlphaKey[] m_AlphaKeys = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            m_ColorKeys = (GradientColorKey[])colorKeys.Clone();
            m_AlphaKeys = (GradientAlphaKey[])alphaKeys.Clone();
            Array.Sort(m_ColorKeys, (a, b) => a.time.CompareTo(b.time));
            Array.Sort(m_AlphaKeys, (a, b) => a.time.CompareTo(b.time));
        }

        // Colour and alpha are blended linearly between their own keys, and held beyond the first and last key.
        public Color Evaluate(float time)
        {
            Color c = Color.white;
            if (m_ColorKeys.Length > 0)
            {
                int n = m_ColorKeys.Length;
                if (time <= m_ColorKeys[0].time) c = m_ColorKeys[0].color;
                else if (time >= m_ColorKeys[n - 1].time) c = m_ColorKeys[n - 1].color;
                else
                {
                    int i = 1;
                    while (m_ColorKeys[i].time < time) i++;
                    GradientColorKey a = m_ColorKeys[i - 1], b = m_ColorKeys[i];
                    c = Color.Lerp(a.color, b.color, b.time > a.time ? (time - a.time) / (b.time - a.time) : 1f);
                }
            }
            float alpha = 1f;
            if (m_AlphaKeys.Length > 0)
            {
                int n = m_AlphaKeys.Length;
                if (time <= m_AlphaKeys[0].time) alpha = m_AlphaKeys[0].alpha;
                else if (time >= m_AlphaKeys[n - 1].time) alpha = m_AlphaKeys[n - 1].alpha;
                else
                {
                    int i = 1;
                    while (m_AlphaKeys[i].time < time) i++;
                    GradientAlphaKey a = m_AlphaKeys[i - 1], b = m_AlphaKeys[i];
                    alpha = Mathf.Lerp(a.alpha, b.alpha, b.time > a.time ? (time - a.time) / (b.time - a.time) : 1f);
                }
            }
            return new Color(c.r, c.g, c.b, alpha);
        }
    }
}
