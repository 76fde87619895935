// Stand-in for the engine: Animator and its controller, state info and state machine behaviours (state holders, nothing animated).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum AnimatorCullingMode
    {
        AlwaysAnimate = 0,
        CullUpdateTransforms = 1,
        CullCompletely = 2
    }

    public enum AnimatorUpdateMode
    {
        Normal = 0,
        AnimatePhysics = 1,
        UnscaledTime = 2
    }

    public enum AnimatorControllerParameterType
    {
        Float = 1,
        Int = 3,
        Bool = 4,
        Trigger = 9
    }

    /// <summary>The animation controller asset an Animator plays; only its clips are kept.</summary>
    public class RuntimeAnimatorController : Object
    {
        [SerializeField]
        private AnimationClip[] m_AnimationClips = new AnimationClip[0];

        public AnimationClip[] animationClips
        {
            get { return (AnimationClip[])m_AnimationClips.Clone(); }
            set { m_AnimationClips = value != null ? (AnimationClip[])value.Clone() : new AnimationClip[0]; }
        }
    }

    /// <summary>A controller that swaps some clips of another controller by name.</summary>
    public class AnimatorOverrideController : RuntimeAnimatorController
    {
        [SerializeField]
        private RuntimeAnimatorController m_Controller;
        [SerializeField]
        private List<string> m_OverrideNames = new List<string>();
        [SerializeField]
        private List<AnimationClip> m_OverrideClips = new List<AnimationClip>();

        public AnimatorOverrideController()
        {
        }

        public AnimatorOverrideController(RuntimeAnimatorController controller)
        {
            m_Controller = controller;
        }

        public RuntimeAnimatorController runtimeAnimatorController
        {
            get { return m_Controller; }
            set { m_Controller = value; }
        }

        /// <summary>The clip used in place of the named original clip, or the original when not overridden.</summary>
        public AnimationClip this[string name]
        {
            get
            {
                int i = m_OverrideNames.IndexOf(name);
                if (i >= 0 && m_OverrideClips[i] != null)
                {
                    return m_OverrideClips[i];
                }
                if (m_Controller != null)
                {
                    foreach (AnimationClip c in m_Controller.animationClips)
                    {
                        if (c != null && c.name == name)
                        {
                            return c;
                        }
                    }
                }
                return null;
            }
            set
            {
                int i = m_OverrideNames.IndexOf(name);
                if (i >= 0)
                {
                    m_OverrideClips[i] = value;
                }
                else
                {
                    m_OverrideNames.Add(name);
                    m_OverrideClips.Add(value);
                }
            }
        }

        public AnimationClip this[AnimationClip clip]
        {
            get { return clip != null ? this[clip.name] : null; }
            set
            {
                if (clip != null)
                {
                    this[clip.name] = value;
                }
            }
        }
    }

    /// <summary>What an Animator layer is playing.</summary>
    public struct AnimatorStateInfo
    {
        internal int m_FullPath;
        internal int m_Name;
        internal float m_NormalizedTime;
        internal float m_Length;
        internal float m_Speed;
        internal bool m_Loop;

        public int fullPathHash
        {
            get { return m_FullPath; }
        }

        public int shortNameHash
        {
            get { return m_Name; }
        }

        public int nameHash
        {
            get { return m_FullPath; }
        }

        public float normalizedTime
        {
            get { return m_NormalizedTime; }
        }

        public float length
        {
            get { return m_Length; }
        }

        public float speed
        {
            get { return m_Speed; }
        }

        public bool loop
        {
            get { return m_Loop; }
        }

        /// <summary>True when the state is the one of that name (short name or full path).</summary>
        public bool IsName(string name)
        {
            int hash = Animator.StringToHash(name);
            return hash == m_FullPath || hash == m_Name;
        }
    }

    /// <summary>A clip playing in an Animator layer, with its blend weight.</summary>
    public struct AnimatorClipInfo
    {
        internal AnimationClip m_Clip;
        internal float m_Weight;

        public AnimationClip clip
        {
            get { return m_Clip; }
        }

        public float weight
        {
            get { return m_Weight; }
        }
    }

    /// <summary>A script on an animator state: the engine calls it as states are entered and left.</summary>
    public abstract class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
        }

        public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
        }

        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
        }

        public virtual void OnStateMove(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
        }

        public virtual void OnStateIK(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
        }
    }

    /// <summary>
    /// Keeps the parameters the game sets (floats, ints, bools, triggers, by name or by hash) and
    /// the state last asked for with Play; nothing is animated.
    /// </summary>
    public class Animator : Behaviour
    {
        [SerializeField]
        private RuntimeAnimatorController m_Controller;
        [SerializeField]
        private bool m_ApplyRootMotion;
        [SerializeField]
        private AnimatorCullingMode m_CullingMode = AnimatorCullingMode.AlwaysAnimate;
        [SerializeField]
        private AnimatorUpdateMode m_UpdateMode = AnimatorUpdateMode.Normal;

        [NonSerialized]
        private Dictionary<int, float> m_Floats;
        [NonSerialized]
        private Dictionary<int, int> m_Ints;
        [NonSerialized]
        private Dictionary<int, bool> m_Bools;
        [NonSerialized]
        private Dictionary<int, bool> m_Triggers;
        [NonSerialized]
        private Dictionary<int, int> m_LayerStates;
        [NonSerialized]
        private Dictionary<int, float> m_LayerStateTimes;
        [NonSerialized]
        private Dictionary<int, float> m_LayerWeights;
        [NonSerialized]
        private List<StateBehaviour> m_Behaviours;

        protected Animator()
        {
        }

        /// <summary>A stable hash of the name (FNV-1a over its UTF-16 code units), the same in every run.</summary>
        public static int StringToHash(string name)
        {
            if (name == null)
            {
                return 0;
            }
            unchecked
            {
                uint hash = 2166136261;
                foreach (char c in name)
                {
                    hash ^= (byte)c;
                    hash *= 16777619;
                    hash ^= (byte)(c >> 8);
                    hash *= 16777619;
                }
                return (int)hash;
            }
        }

        Dictionary<int, float> Floats
        {
            get { return m_Floats ?? (m_Floats = new Dictionary<int, float>()); }
        }

        Dictionary<int, int> Ints
        {
            get { return m_Ints ?? (m_Ints = new Dictionary<int, int>()); }
        }

        Dictionary<int, bool> Bools
        {
            get { return m_Bools ?? (m_Bools = new Dictionary<int, bool>()); }
        }

        Dictionary<int, bool> Triggers
        {
            get { return m_Triggers ?? (m_Triggers = new Dictionary<int, bool>()); }
        }

        Dictionary<int, int> LayerStates
        {
            get { return m_LayerStates ?? (m_LayerStates = new Dictionary<int, int>()); }
        }

        Dictionary<int, float> LayerStateTimes
        {
            get { return m_LayerStateTimes ?? (m_LayerStateTimes = new Dictionary<int, float>()); }
        }

        Dictionary<int, float> LayerWeights
        {
            get { return m_LayerWeights ?? (m_LayerWeights = new Dictionary<int, float>()); }
        }

        List<StateBehaviour> Behaviours
        {
            get { return m_Behaviours ?? (m_Behaviours = new List<StateBehaviour>()); }
        }

        public RuntimeAnimatorController runtimeAnimatorController
        {
            get { return m_Controller; }
            set { m_Controller = value; }
        }

        public bool applyRootMotion
        {
            get { return m_ApplyRootMotion; }
            set { m_ApplyRootMotion = value; }
        }

        public AnimatorCullingMode cullingMode
        {
            get { return m_CullingMode; }
            set { m_CullingMode = value; }
        }

        public AnimatorUpdateMode updateMode
        {
            get { return m_UpdateMode; }
            set { m_UpdateMode = value; }
        }

        public float speed { get; set; } = 1.0f;

        public bool logWarnings { get; set; } = true;

        public bool fireEvents { get; set; } = true;

        public bool isInitialized
        {
            get { return m_Controller != null && isActiveAndEnabled; }
        }

        public int layerCount
        {
            get { return 1; }
        }

        // ---- Parameters

        public void SetFloat(string name, float value)
        {
            SetFloat(StringToHash(name), value);
        }

        public void SetFloat(int id, float value)
        {
            Floats[id] = value;
        }

        public void SetFloat(string name, float value, float dampTime, float deltaTime)
        {
            SetFloat(StringToHash(name), value);
        }

        public void SetFloat(int id, float value, float dampTime, float deltaTime)
        {
            SetFloat(id, value);
        }

        public float GetFloat(string name)
        {
            return GetFloat(StringToHash(name));
        }

        public float GetFloat(int id)
        {
            float v;
            return Floats.TryGetValue(id, out v) ? v : 0.0f;
        }

        public void SetInteger(string name, int value)
        {
            SetInteger(StringToHash(name), value);
        }

        public void SetInteger(int id, int value)
        {
            Ints[id] = value;
        }

        public int GetInteger(string name)
        {
            return GetInteger(StringToHash(name));
        }

        public int GetInteger(int id)
        {
            int v;
            return Ints.TryGetValue(id, out v) ? v : 0;
        }

        public void SetBool(string name, bool value)
        {
            SetBool(StringToHash(name), value);
        }

        public void SetBool(int id, bool value)
        {
            Bools[id] = value;
        }

        public bool GetBool(string name)
        {
            return GetBool(StringToHash(name));
        }

        public bool GetBool(int id)
        {
            bool v;
            return Bools.TryGetValue(id, out v) && v;
        }

        /// <summary>Sets the trigger; it stays set until reset (no state machine consumes it).</summary>
        public void SetTrigger(string name)
        {
            SetTrigger(StringToHash(name));
        }

        public void SetTrigger(int id)
        {
            Triggers[id] = true;
        }

        public void ResetTrigger(string name)
        {
            ResetTrigger(StringToHash(name));
        }

        public void ResetTrigger(int id)
        {
            Triggers[id] = false;
        }

        /// <summary>Whether the trigger is set (the stand-in's way to read a trigger back).</summary>
        public bool IsTriggerSet(string name)
        {
            return IsTriggerSet(StringToHash(name));
        }

        public bool IsTriggerSet(int id)
        {
            bool v;
            return Triggers.TryGetValue(id, out v) && v;
        }

        // ---- States

        /// <summary>
        /// Records the state as the layer's current state (layer -1 means the base layer), running
        /// the exit and enter callbacks of the state behaviours when the state changes.
        /// </summary>
        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            Play(StringToHash(stateName), layer, normalizedTime);
        }

        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            int l = layer < 0 ? 0 : layer;
            int previous;
            bool hadState = LayerStates.TryGetValue(l, out previous);
            bool changed = !hadState || previous != stateNameHash;
            if (changed && hadState)
            {
                CallBehaviours(l, previous, false);
            }
            LayerStates[l] = stateNameHash;
            LayerStateTimes[l] = float.IsNegativeInfinity(normalizedTime) ? 0.0f : normalizedTime;
            if (changed)
            {
                CallBehaviours(l, stateNameHash, true);
            }
        }

        public void CrossFade(string stateName, float normalizedTransitionDuration, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            Play(stateName, layer, normalizedTime);
        }

        public void CrossFade(int stateNameHash, float normalizedTransitionDuration, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            Play(stateNameHash, layer, normalizedTime);
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            AnimatorStateInfo info = new AnimatorStateInfo();
            int state;
            if (LayerStates.TryGetValue(layerIndex, out state))
            {
                info.m_FullPath = state;
                info.m_Name = state;
                info.m_NormalizedTime = LayerStateTimes[layerIndex];
            }
            info.m_Speed = speed;
            return info;
        }

        public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex)
        {
            return new AnimatorStateInfo();
        }

        public bool IsInTransition(int layerIndex)
        {
            return false;
        }

        public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex)
        {
            return new AnimatorClipInfo[0];
        }

        public bool HasState(int layerIndex, int stateID)
        {
            return LayerStates.ContainsKey(layerIndex) && LayerStates[layerIndex] == stateID;
        }

        public float GetLayerWeight(int layerIndex)
        {
            float w;
            return LayerWeights.TryGetValue(layerIndex, out w) ? w : (layerIndex == 0 ? 1.0f : 0.0f);
        }

        public void SetLayerWeight(int layerIndex, float weight)
        {
            LayerWeights[layerIndex] = weight;
        }

        public void Rebind()
        {
        }

        public void Update(float deltaTime)
        {
        }

        // ---- State machine behaviours

        /// <summary>
        /// Puts a behaviour on a state, as the controller asset would (for scene content): when
        /// Play moves the layer into that state the behaviour's OnStateEnter runs, and when Play
        /// moves it out, OnStateExit.
        /// </summary>
        public void AddStateBehaviour(string stateName, StateMachineBehaviour behaviour, int layer = 0)
        {
            if (behaviour == null)
            {
                return;
            }
            Behaviours.Add(new StateBehaviour(layer, StringToHash(stateName), behaviour));
        }

        void CallBehaviours(int layer, int state, bool enter)
        {
            AnimatorStateInfo info = GetCurrentAnimatorStateInfo(layer);
            foreach (StateBehaviour b in Behaviours.ToArray())
            {
                if (b.m_Layer != layer || b.m_State != state || b.m_Behaviour == null)
                {
                    continue;
                }
                if (enter)
                {
                    b.m_Behaviour.OnStateEnter(this, info, layer);
                }
                else
                {
                    b.m_Behaviour.OnStateExit(this, info, layer);
                }
            }
        }

        public T GetBehaviour<T>() where T : StateMachineBehaviour
        {
            foreach (StateBehaviour b in Behaviours)
            {
                T t = b.m_Behaviour as T;
                if (t != null)
                {
                    return t;
                }
            }
            return null;
        }

        public T[] GetBehaviours<T>() where T : StateMachineBehaviour
        {
            List<T> found = new List<T>();
            foreach (StateBehaviour b in Behaviours)
            {
                T t = b.m_Behaviour as T;
                if (t != null && !found.Contains(t))
                {
                    found.Add(t);
                }
            }
            return found.ToArray();
        }

        sealed class StateBehaviour
        {
            internal readonly int m_Layer;
            internal readonly int m_State;
            internal readonly StateMachineBehaviour m_Behaviour;

            internal StateBehaviour(int layer, int state, StateMachineBehaviour behaviour)
            {
                m_Layer = layer;
                m_State = state;
                m_Behaviour = behaviour;
            }
        }
    }
}
