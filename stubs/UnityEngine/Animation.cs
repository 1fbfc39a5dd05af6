// Stand-in for the Unity engine's animation types (Unity engine): animators and animations hold the state and
// parameters set on them; no clip plays. AnimationCurve evaluates its keys.
using System.Collections.Generic;

namespace UnityEngine
{
    public partial struct Keyframe
    {
        public float time;
        public float value;

        public Keyframe(float time, float value) { this.time = time; this.value = value; }
    }

    /// <summary>Keys have flat tangents (as new Keyframe(time, value) makes them): between two keys the value follows
    /// the Hermite curve, 3s^2 - 2s^3 of the way; outside the keys it holds the end value.</summary>
    [System.Serializable]
    public partial class AnimationCurve
    {
        public Keyframe[] keys { get; set; }

        public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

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
            for (int i = 1; i < keys.Length; i++)
            {
                if (time <= keys[i].time)
                {
                    Keyframe a = keys[i - 1], b = keys[i];
                    float s = (time - a.time) / (b.time - a.time);
                    return a.value + (b.value - a.value) * s * s * (3f - 2f * s);
                }
            }
            return keys[keys.Length - 1].value;
        }
    }

    public partial class AnimatorControllerParameter
    {
        public string name { get; set; }
    }

    public partial struct AnimatorStateInfo
    {
        internal string stateName;

        public float normalizedTime { get { return 0f; } }

        public bool IsName(string name) { return stateName == name; }
    }

    public partial struct AnimatorClipInfo
    {
    }

    public partial class Animator : Behaviour
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();
        string state;

        public bool isInitialized { get { return gameObject.activeInHierarchy; } }
        public float speed { get; set; } = 1f;

        public AnimatorControllerParameter[] parameters { get { return new AnimatorControllerParameter[0]; } }

        public void Play(string stateName) { state = stateName; }
        public void SetTrigger(string name) { values[name] = true; }
        public void ResetTrigger(string name) { values.Remove(name); }
        public void SetBool(string name, bool value) { values[name] = value; }
        public void SetInteger(string name, int value) { values[name] = value; }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) { return new AnimatorStateInfo { stateName = state }; }
        public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex) { return new AnimatorClipInfo[0]; }
    }

    public sealed partial class Animation : Behaviour
    {
        public bool Play() { return false; }
    }
}
