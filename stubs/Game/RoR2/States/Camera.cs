// Stand-in for the game's camera targeting: a body's camera parameters, the overrides states push on top of
// them (nothing is drawn; the active overrides and the resulting parameters are kept), recoil, and the
// camera modes namespace.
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
        public CharacterCameraParamsData data = new CharacterCameraParamsData
        {
            minPitch = -70f,
            maxPitch = 70f,
            wallCushion = 0.1f,
            pivotVerticalOffset = 1.6f,
            idealLocalCameraPos = new Vector3(0f, 0f, -12f),
            fov = 60f
        };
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
            public float transitionDuration;
            public float addedTime;
        }

        public CharacterCameraParams cameraParams;
        [NonSerialized]
        public Vector2 recoil;

        [NonSerialized]
        private readonly List<ActiveOverride> overrides = new List<ActiveOverride>();

        public IReadOnlyList<ActiveOverride> activeOverrides => overrides;

        public CameraParamsOverrideHandle AddParamsOverride(CameraParamsOverrideRequest request, float transitionDuration = 0.2f)
        {
            var entry = new ActiveOverride { request = request, transitionDuration = transitionDuration, addedTime = Time.time };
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

        public void AddRecoil(float verticalMin, float verticalMax, float horizontalMin, float horizontalMax)
        {
            recoil += new Vector2(UnityEngine.Random.Range(horizontalMin, horizontalMax), UnityEngine.Random.Range(verticalMin, verticalMax));
        }
    }
}

namespace RoR2.CameraModes
{
    /// <summary>The player's ordinary camera mode (the plug-in only imports the namespace).</summary>
    public class CameraModePlayerBasic
    {
        public static readonly CameraModePlayerBasic playerBasic = new CameraModePlayerBasic();
        public bool isSpectatorMode;
    }
}
