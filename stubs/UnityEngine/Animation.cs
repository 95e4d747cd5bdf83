// Stand-in for the Unity engine (Animator, AnimationCurve, StateMachineBehaviour); not the real thing.
// Nothing is animated: an Animator keeps the parameters set on it and the state it was told to play.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum AnimatorControllerParameterType { Bool = 4 }

    [Serializable]
    public class AnimatorControllerParameter
    {
        public string name;
        public AnimatorControllerParameterType type;
        public int nameHash => Animator.StringToHash(name);
    }

    public struct AnimatorStateInfo
    {
        public int shortNameHash { get; internal set; }
        public float normalizedTime { get; internal set; }
    }

    public class Animator : Behaviour
    {
        private readonly Dictionary<int, object> _values = new Dictionary<int, object>();
        private AnimatorStateInfo _state;

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        /// <summary>
        /// Fixed at no movement and no turn in this stub, unlike Unity, where these give the root
        /// motion of the last evaluated frame.
        /// </summary>
        public Vector3 deltaPosition => Vector3.zero;
        public Quaternion deltaRotation => Quaternion.identity;

        /// <summary>The parameters its controller declares; none without a controller.</summary>
        public AnimatorControllerParameter[] parameters
            => runtimeAnimatorController ? runtimeAnimatorController.parameters : Array.Empty<AnimatorControllerParameter>();

        /// <summary>Deterministic 32-bit FNV-1a hash of the name.</summary>
        public static int StringToHash(string name)
        {
            unchecked
            {
                var h = 2166136261u;
                foreach (var c in name)
                {
                    h = (h ^ c) * 16777619u;
                }
                return (int)h;
            }
        }

        private T Get<T>(int id) => _values.TryGetValue(id, out var v) && v is T t ? t : default;

        public void SetBool(int id, bool value) => _values[id] = value;
        public void SetFloat(int id, float value) => _values[id] = value;

        /// <summary>Moves the value towards the target, closing the gap over about dampTime seconds.</summary>
        public void SetFloat(int id, float value, float dampTime, float deltaTime)
            => _values[id] = dampTime <= 0f ? value : Mathf.Lerp(GetFloat(id), value, deltaTime / dampTime);

        public void SetInteger(int id, int value) => _values[id] = value;
        /// <summary>
        /// The trigger stays true here until ResetTrigger or Rebind, unlike Unity, which clears it
        /// by itself once a transition uses it.
        /// </summary>
        public void SetTrigger(int id) => _values[id] = true;
        public void ResetTrigger(int id) => _values[id] = false;
        public bool GetBool(int id) => Get<bool>(id);
        public float GetFloat(int id) => Get<float>(id);

        /// <summary>
        /// The layer index is ignored and normalizedTime never advances in this stub, unlike Unity,
        /// which keeps a state for each layer and moves its time on as it plays.
        /// </summary>
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => _state;
        public void Play(int stateNameHash, int layer, float normalizedTime)
            => _state = new AnimatorStateInfo { shortNameHash = stateNameHash, normalizedTime = normalizedTime };

        /// <summary>Back to the controller's defaults: values set are dropped.</summary>
        public void Rebind()
        {
            _values.Clear();
            _state = default;
        }
    }

    public class RuntimeAnimatorController : Object
    {
        /// <summary>The parameters the controller declares (from its JSON asset; none for a blank one).</summary>
        public AnimatorControllerParameter[] parameters = Array.Empty<AnimatorControllerParameter>();
    }

    public abstract class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
    }

    [Serializable]
    public struct Keyframe
    {
        public float time, value;
        public Keyframe(float time, float value) { this.time = time; this.value = value; }
    }

    /// <summary>A curve through its keys, linear between them and flat outside; EaseInOut is smoothstepped.</summary>
    [Serializable]
    public class AnimationCurve
    {
        public Keyframe[] keys;
        public bool smooth;

        public AnimationCurve(params Keyframe[] keys) => this.keys = keys;

        public int length => keys.Length;
        public Keyframe this[int index] => keys[index];

        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
            => new AnimationCurve(new Keyframe(timeStart, valueStart), new Keyframe(timeEnd, valueEnd));
        public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd)
            => new AnimationCurve(new Keyframe(timeStart, valueStart), new Keyframe(timeEnd, valueEnd)) { smooth = true };

        public float Evaluate(float time)
        {
            if (keys == null || keys.Length == 0)
            {
                return 0f;
            }
            if (time <= keys[0].time)
            {
                return keys[0].value;
            }
            for (var i = 1; i < keys.Length; i++)
            {
                if (time <= keys[i].time)
                {
                    var a = keys[i - 1];
                    var b = keys[i];
                    var t = b.time > a.time ? (time - a.time) / (b.time - a.time) : 1f;
                    return Mathf.LerpUnclamped(a.value, b.value, smooth ? t * t * (3f - 2f * t) : t);
                }
            }
            return keys[keys.Length - 1].value;
        }
    }
}
