// Stand-in for Unity's Animator: named layers (filled in by whoever builds the model), the state last
// played on each layer, and float parameters. No clips run and nothing is reported.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        /// <summary>Stand-in only: the controller's layer names, index = layer.</summary>
        public string[] layerNames = { "Base Layer" };

        [NonSerialized] private Dictionary<int, string> states = new Dictionary<int, string>();
        [NonSerialized] private Dictionary<string, float> floats = new Dictionary<string, float>();

        public int GetLayerIndex(string layerName) => layerNames == null ? -1 : Array.IndexOf(layerNames, layerName);

        public void Play(string stateName, int layer = -1)
        {
            if (layer < 0) layer = 0;
            if (layerNames != null && layer >= layerNames.Length)
            {
                Debug.LogWarning("Invalid Layer Index '" + layer + "'");
                return;
            }
            states[layer] = stateName;
        }

        /// <summary>Stand-in only: the state last played on a layer, or null.</summary>
        public string GetCurrentStateName(int layer) => states.TryGetValue(layer, out string s) ? s : null;

        public void SetFloat(string name, float value) => floats[name] = value;
        public float GetFloat(string name) => floats.TryGetValue(name, out float f) ? f : 0f;
    }
}
