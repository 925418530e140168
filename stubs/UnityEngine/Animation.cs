// Stand-in for UnityEngine's Animator (with AnimatorStateInfo, AnimatorControllerParameter and
// their enums) and the legacy Animation component. No controller or clip ships, so nothing is
// animated: the Animator holds its parameters, speed and settings, and the state that Play
// last asked for, whose normalized time runs with the frame loop's time (one second a loop).
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    public enum AnimatorControllerParameterType { Float = 1, Int = 3, Bool = 4, Trigger = 9 }

    public enum AnimatorCullingMode { AlwaysAnimate = 0, CullUpdateTransforms = 1, CullCompletely = 2 }

    public enum AnimatorUpdateMode { Normal = 0, AnimatePhysics = 1, UnscaledTime = 2 }

    public class AnimatorControllerParameter
    {
        public string name { get; set; }
        public AnimatorControllerParameterType type { get; set; }
    }

    public struct AnimatorStateInfo
    {
        internal int m_Name;
        internal float m_NormalizedTime;

        public int shortNameHash => m_Name;
        public float normalizedTime => m_NormalizedTime;
        public bool IsName(string name) => Animator.StringToHash(name) == m_Name;
    }

    public class Animator : Behaviour
    {
        [NonSerialized] private readonly Dictionary<int, object> values = new Dictionary<int, object>();
        [NonSerialized] private readonly Dictionary<int, AnimatorControllerParameterType> types = new Dictionary<int, AnimatorControllerParameterType>();
        [NonSerialized] private readonly Dictionary<int, string> names = new Dictionary<int, string>();
        [NonSerialized] private int m_State;
        [NonSerialized] private float m_StateTime;

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public Avatar avatar { get; set; }
        public float speed { get; set; } = 1f;
        public bool applyRootMotion { get; set; }
        public AnimatorCullingMode cullingMode { get; set; }
        public AnimatorUpdateMode updateMode { get; set; }

        // Unity's hash of a state or parameter name (CRC-32 of its UTF-8 bytes).
        public static int StringToHash(string name)
        {
            uint crc = 0xFFFFFFFF;
            foreach (byte b in Encoding.UTF8.GetBytes(name ?? ""))
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
            }
            return unchecked((int)~crc);
        }

        // The parameters code has set (no controller ships to declare others).
        public AnimatorControllerParameter[] parameters
        {
            get
            {
                var list = new List<AnimatorControllerParameter>();
                foreach (var kv in types) list.Add(new AnimatorControllerParameter { name = names.TryGetValue(kv.Key, out string n) ? n : kv.Key.ToString(), type = kv.Value });
                return list.ToArray();
            }
        }

        private int Key(string name)
        {
            int id = StringToHash(name);
            names[id] = name;
            return id;
        }

        public void SetBool(string name, bool value) => SetBool(Key(name), value);
        /// <summary>
        /// Any id becomes a Bool parameter here, where Unity warns about, and keeps nothing for, a
        /// name its controller does not declare.
        /// </summary>
        public void SetBool(int id, bool value) { values[id] = value; types[id] = AnimatorControllerParameterType.Bool; }
        public bool GetBool(string name) => GetBool(StringToHash(name));
        public bool GetBool(int id) => values.TryGetValue(id, out object v) && v is bool b && b;
        public void SetTrigger(string name) => SetTrigger(Key(name));
        public void SetTrigger(int id) { values[id] = true; types[id] = AnimatorControllerParameterType.Trigger; }
        public void ResetTrigger(string name) => ResetTrigger(StringToHash(name));
        public void ResetTrigger(int id) { if (types.TryGetValue(id, out var t) && t == AnimatorControllerParameterType.Trigger) values[id] = false; }

        private float Now => updateMode == AnimatorUpdateMode.UnscaledTime ? Time.unscaledTime : Time.time;

        public void Play(string stateName) => Play(StringToHash(stateName), -1, float.NegativeInfinity);
        public void Play(string stateName, int layer) => Play(StringToHash(stateName), layer, float.NegativeInfinity);
        public void Play(string stateName, int layer, float normalizedTime) => Play(StringToHash(stateName), layer, normalizedTime);
        public void Play(int stateNameHash) => Play(stateNameHash, -1, float.NegativeInfinity);
        public void Play(int stateNameHash, int layer) => Play(stateNameHash, layer, float.NegativeInfinity);

        public void Play(int stateNameHash, int layer, float normalizedTime)
        {
            if (stateNameHash != 0) m_State = stateNameHash;
            float t = float.IsNegativeInfinity(normalizedTime) ? (stateNameHash == m_State ? CurrentTime() : 0f) : normalizedTime;
            m_StateTime = Now - t / (speed == 0f ? 1f : speed);
        }

        private float CurrentTime() => (Now - m_StateTime) * speed;

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) =>
            new AnimatorStateInfo { m_Name = m_State, m_NormalizedTime = CurrentTime() };

        /// <summary>
        /// Always false here: with no controller nothing transitions, while Unity reports true
        /// during a transition.
        /// </summary>
        public bool IsInTransition(int layerIndex) => false;

        // Back to the start: parameters cleared, no state.
        public void Rebind()
        {
            // Unity sets parameters back to their controller defaults; with none here they are
            // removed, so parameters turns empty.
            values.Clear();
            types.Clear();
            names.Clear();
            m_State = 0;
            m_StateTime = Now;
        }

        // Moves the animation on by deltaTime at once.
        public void Update(float deltaTime) { m_StateTime -= deltaTime; }
    }

    public class Animation : Behaviour
    {
    }
}
