// Stand-in for the Unity engine's Animator: keeps its avatar, controller, parameters and the state last played or faded to; no animation is played.
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        private readonly Dictionary<int, AnimatorControllerParameter> parameterTypes = new Dictionary<int, AnimatorControllerParameter>();

        private readonly Dictionary<int, float> values = new Dictionary<int, float>();

        private readonly Dictionary<int, AnimatorStateInfo> layerStates = new Dictionary<int, AnimatorStateInfo>();

        public Avatar avatar { get; set; }

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }

        // The parameters set so far (a controller asset is not loaded, so it declares none of its own).
        public AnimatorControllerParameter[] parameters => parameterTypes.Values.ToArray();

        // A stable hash of a state or parameter name (FNV-1a of its UTF-8 bytes).
        public static int StringToHash(string name)
        {
            uint hash = 2166136261;
            foreach (byte b in Encoding.UTF8.GetBytes(name ?? ""))
            {
                hash = (hash ^ b) * 16777619;
            }
            return (int)hash;
        }

        public void SetFloat(int id, float value)
        {
            Set(id, AnimatorControllerParameterType.Float, value);
        }

        public void SetInteger(int id, int value)
        {
            Set(id, AnimatorControllerParameterType.Int, value);
        }

        public void SetBool(int id, bool value)
        {
            Set(id, AnimatorControllerParameterType.Bool, value ? 1f : 0f);
        }

        public void SetTrigger(int id)
        {
            Set(id, AnimatorControllerParameterType.Trigger, 1f);
        }

        public float GetFloat(int id)
        {
            return values.TryGetValue(id, out float value) ? value : 0f;
        }

        public int GetInteger(int id)
        {
            return (int)GetFloat(id);
        }

        public bool GetBool(int id)
        {
            return GetFloat(id) != 0f;
        }

        public void Play(string stateName)
        {
            layerStates[0] = new AnimatorStateInfo { fullPathHash = StringToHash(stateName) };
        }

        public void CrossFade(int stateHashName, float normalizedTransitionDuration)
        {
            CrossFade(stateHashName, normalizedTransitionDuration, 0, 0f);
        }

        public void CrossFade(int stateHashName, float normalizedTransitionDuration, int layer, float normalizedTimeOffset)
        {
            layerStates[layer] = new AnimatorStateInfo { fullPathHash = stateHashName, normalizedTime = normalizedTimeOffset };
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            return layerStates.TryGetValue(layerIndex, out AnimatorStateInfo state) ? state : default(AnimatorStateInfo);
        }

        // Without a controller asset there are no states to check against: any state is taken to exist.
        public bool HasState(int layerIndex, int stateID)
        {
            return true;
        }

        private void Set(int id, AnimatorControllerParameterType type, float value)
        {
            if (!parameterTypes.ContainsKey(id))
            {
                parameterTypes[id] = new AnimatorControllerParameter { type = type, nameHash = id };
            }
            values[id] = value;
        }
    }
}
