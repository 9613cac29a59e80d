// Stand-in for the game's camera targeting: a body's camera parameters and the overrides states push on top
// of them (nothing is drawn; the active overrides are kept), and the camera modes namespace.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace RoR2
{
    [Serializable]
    public struct CharacterCameraParamsData
    {
        public float minPitch;
        public float maxPitch;
        public float wallCushion;
        public float pivotVerticalOffset;
        public Vector3 idealLocalCameraPos;
        public float fov;
    }

    public class CharacterCameraParams : ScriptableObject
    {
        public CharacterCameraParamsData data;
    }

    public class CameraTargetParams : MonoBehaviour
    {
        public struct CameraParamsOverrideRequest
        {
            public CharacterCameraParamsData cameraParamsData;
            public float priority;
        }

        public struct CameraParamsOverrideHandle
        {
            internal ActiveOverride target;
            public bool isValid => target != null;
        }

        public class ActiveOverride
        {
            public CameraParamsOverrideRequest request;
        }

        public CharacterCameraParams cameraParams;

        [NonSerialized]
        private readonly List<ActiveOverride> overrides = new List<ActiveOverride>();

        public IReadOnlyList<ActiveOverride> activeOverrides => overrides;

        /// <summary>
        /// transitionDuration only goes into the log and the override takes effect at once, whereas
        /// the game blends the camera into the override over that time.
        /// </summary>
        public CameraParamsOverrideHandle AddParamsOverride(CameraParamsOverrideRequest request, float transitionDuration = 0.2f)
        {
            var entry = new ActiveOverride { request = request };
            overrides.Add(entry);
            EngineLoop.Report("info", gameObject.name + " camera override added (priority " + request.priority.ToString("F1")
                + ", blend " + transitionDuration.ToString("F1") + " s)");
            return new CameraParamsOverrideHandle { target = entry };
        }

        public CameraParamsOverrideHandle RemoveParamsOverride(CameraParamsOverrideHandle handle, float transitionDuration = 0.2f)
        {
            if (handle.target != null && overrides.Remove(handle.target))
                EngineLoop.Report("info", gameObject.name + " camera override removed (blend " + transitionDuration.ToString("F1") + " s)");
            return default;
        }
    }
}

namespace RoR2.CameraModes
{
    // The plug-in only imports the namespace.
    public class CameraModePlayerBasic
    {
    }
}
