// Stand-in for the engine: Animator and its controller, state info and state machine behaviours (parameters
// and the controller's states with their clips' events and behaviours, played as the loop steps; nothing animated).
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

    /// <summary>
    /// The animation controller asset an Animator plays: its clips and, as the asset defines them,
    /// its states and the transitions between them.
    /// </summary>
    public class RuntimeAnimatorController : Object
    {
        [SerializeField]
        private AnimationClip[] m_AnimationClips = new AnimationClip[0];

        [NonSerialized]
        internal readonly List<State> m_States = new List<State>();
        [NonSerialized]
        internal readonly List<Transition> m_Transitions = new List<Transition>();

        public AnimationClip[] animationClips
        {
            get { return (AnimationClip[])m_AnimationClips.Clone(); }
            set { m_AnimationClips = value != null ? (AnimationClip[])value.Clone() : new AnimationClip[0]; }
        }

        /// <summary>
        /// Adds a state as the asset defines it (the stand-in's way for scene content to build a
        /// controller): it plays the clip, whose events are sent at their times, and its behaviours
        /// hear it entered and left. The first state added is the one an Animator starts in; a
        /// state whose clip has a length goes back to it at the clip's end, one without plays on
        /// until a transition leaves it.
        /// </summary>
        public void AddState(string name, AnimationClip clip, params StateMachineBehaviour[] behaviours)
        {
            m_States.Add(new State(Animator.StringToHash(name), clip, behaviours));
            if (clip != null && Array.IndexOf(m_AnimationClips, clip) < 0)
            {
                List<AnimationClip> clips = new List<AnimationClip>(m_AnimationClips);
                clips.Add(clip);
                m_AnimationClips = clips.ToArray();
            }
        }

        /// <summary>
        /// Adds a transition into a state, taken when the parameter holds (a bool that is true, or
        /// a trigger, which the transition uses up), from the named state or, when from is null,
        /// from any state (itself too). An Animator tries them in the order they were added, one a
        /// frame.
        /// </summary>
        public void AddTransition(string from, string to, string parameter)
        {
            m_Transitions.Add(new Transition(from != null ? Animator.StringToHash(from) : (int?)null, Animator.StringToHash(to), Animator.StringToHash(parameter)));
        }

        internal State FindState(int hash)
        {
            foreach (State state in m_States)
            {
                if (state.m_Hash == hash)
                {
                    return state;
                }
            }
            return null;
        }

        internal sealed class State
        {
            internal readonly int m_Hash;
            internal readonly AnimationClip m_Clip;
            internal readonly StateMachineBehaviour[] m_Behaviours;

            internal State(int hash, AnimationClip clip, StateMachineBehaviour[] behaviours)
            {
                m_Hash = hash;
                m_Clip = clip;
                m_Behaviours = behaviours ?? new StateMachineBehaviour[0];
            }

            internal float Length
            {
                get { return m_Clip != null ? m_Clip.length : 0.0f; }
            }
        }

        internal sealed class Transition
        {
            internal readonly int? m_From;
            internal readonly int m_To;
            internal readonly int m_Parameter;

            internal Transition(int? from, int to, int parameter)
            {
                m_From = from;
                m_To = to;
                m_Parameter = parameter;
            }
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
    /// the state last asked for with Play. The states its controller defines are played as the
    /// player loop steps (see StepStates); nothing is animated.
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
        private float m_StateSeconds;
        [NonSerialized]
        private float m_EventsSentTo;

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
        /// Moves the layer (layer -1 means the base layer) into the state: a state the controller
        /// defines then plays from that normalized time. The exit and enter callbacks of the state
        /// behaviours run when the state changes.
        /// </summary>
        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            Play(StringToHash(stateName), layer, normalizedTime);
        }

        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            int l = layer < 0 ? 0 : layer;
            int previous;
            bool changed = !LayerStates.TryGetValue(l, out previous) || previous != stateNameHash;
            if (changed || !float.IsNegativeInfinity(normalizedTime))
            {
                Enter(l, stateNameHash, float.IsNegativeInfinity(normalizedTime) ? 0.0f : normalizedTime, changed);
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

        RuntimeAnimatorController.State FindState(int layer, int state)
        {
            return layer == 0 && m_Controller != null ? m_Controller.FindState(state) : null;
        }

        /// <summary>Moves the layer into the state from the normalized time; with callBack, the old state's behaviours hear it left and the new one's hear it entered.</summary>
        void Enter(int layer, int state, float normalizedTime, bool callBack)
        {
            int previous;
            if (callBack && LayerStates.TryGetValue(layer, out previous))
            {
                CallBehaviours(layer, previous, false);
            }
            LayerStates[layer] = state;
            LayerStateTimes[layer] = normalizedTime;
            if (layer == 0)
            {
                RuntimeAnimatorController.State defined = FindState(0, state);
                m_StateSeconds = defined != null ? defined.Length * normalizedTime : 0.0f;
                // An event at the clip's very start is sent on the state's first frame.
                m_EventsSentTo = m_StateSeconds > 0.0f ? m_StateSeconds : -1.0f;
            }
            if (callBack)
            {
                CallBehaviours(layer, state, true);
            }
        }

        /// <summary>
        /// One frame of the base layer's states as the controller defines them, run by the player
        /// loop after Update (as the engine runs its animators): the animator starts in the
        /// controller's first state; the state's clip time runs on by the frame's time (scaled, or
        /// unscaled in that update mode) times the speed, the clip's events it passes are sent by
        /// name to this GameObject, and at the clip's end the first state is entered again;
        /// otherwise the first transition whose parameter holds is taken.
        /// </summary>
        internal void StepStates()
        {
            if (m_Controller == null || m_Controller.m_States.Count == 0)
            {
                return;
            }
            int first = m_Controller.m_States[0].m_Hash;
            int current;
            if (!LayerStates.TryGetValue(0, out current))
            {
                Enter(0, first, 0.0f, true);
                return;
            }
            RuntimeAnimatorController.State state = m_Controller.FindState(current);
            if (state != null && state.Length > 0.0f)
            {
                float from = m_EventsSentTo;
                m_StateSeconds += (m_UpdateMode == AnimatorUpdateMode.UnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime) * speed;
                m_EventsSentTo = m_StateSeconds;
                LayerStateTimes[0] = m_StateSeconds / state.Length;
                foreach (AnimationEvent e in state.m_Clip.events)
                {
                    if (fireEvents && e.time > from && e.time <= m_StateSeconds && LayerStates[0] == current)
                    {
                        gameObject.SendMessage(e.functionName, e.messageOptions);
                    }
                }
                if (LayerStates[0] != current)
                {
                    return;
                }
                if (m_StateSeconds >= state.Length)
                {
                    Enter(0, first, 0.0f, true);
                    return;
                }
            }
            foreach (RuntimeAnimatorController.Transition t in m_Controller.m_Transitions)
            {
                bool fromHere = !t.m_From.HasValue || t.m_From.Value == current;
                if (fromHere && (GetBool(t.m_Parameter) || IsTriggerSet(t.m_Parameter)))
                {
                    ResetTrigger(t.m_Parameter);
                    Enter(0, t.m_To, 0.0f, true);
                    return;
                }
            }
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
                RuntimeAnimatorController.State defined = FindState(layerIndex, state);
                info.m_Length = defined != null ? defined.Length : 0.0f;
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

        /// <summary>The behaviours on the state the controller defines hear it entered or left; what they throw is logged, as the engine does.</summary>
        void CallBehaviours(int layer, int state, bool enter)
        {
            RuntimeAnimatorController.State defined = FindState(layer, state);
            if (defined == null)
            {
                return;
            }
            AnimatorStateInfo info = GetCurrentAnimatorStateInfo(layer);
            foreach (StateMachineBehaviour b in defined.m_Behaviours)
            {
                if (b == null)
                {
                    continue;
                }
                try
                {
                    if (enter)
                    {
                        b.OnStateEnter(this, info, layer);
                    }
                    else
                    {
                        b.OnStateExit(this, info, layer);
                    }
                }
                catch (Exception e)
                {
                    PlayerLoop.LogException(e);
                }
            }
        }

        public T GetBehaviour<T>() where T : StateMachineBehaviour
        {
            T[] found = GetBehaviours<T>();
            return found.Length > 0 ? found[0] : null;
        }

        public T[] GetBehaviours<T>() where T : StateMachineBehaviour
        {
            List<T> found = new List<T>();
            if (m_Controller != null)
            {
                foreach (RuntimeAnimatorController.State state in m_Controller.m_States)
                {
                    foreach (StateMachineBehaviour b in state.m_Behaviours)
                    {
                        T t = b as T;
                        if (t != null && !found.Contains(t))
                        {
                            found.Add(t);
                        }
                    }
                }
            }
            return found.ToArray();
        }
    }
}
