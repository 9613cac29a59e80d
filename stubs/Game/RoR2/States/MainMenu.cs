// Stand-in for the game's title screen controller (its Start runs through the On hook chain) and for the
// RoR2.Networking namespace. MainMenuController.Open() is the stand-in entry point that opens the title scene.
using UnityEngine;

namespace RoR2.UI.MainMenu
{
    public class MainMenuController : MonoBehaviour
    {
        public static MainMenuController instance { get; private set; }

        /// <summary>Stand-in entry point: replaces the title scene object "MainMenu"; its Start runs on the next step.</summary>
        public static MainMenuController Open()
        {
            GameObject previous = instance ? instance.gameObject : null;
            if (previous) DestroyImmediate(previous);
            return new GameObject("MainMenu").AddComponent<MainMenuController>();
        }

        private void Awake()
        {
            instance = this;
        }

        private void Start() => On.RoR2.UI.MainMenu.MainMenuController.InvokeStart(this);

        internal void StartCore()
        {
            EngineLoop.Report("info", "Title screen opened");
        }

        private void OnDestroy()
        {
            if (instance == this) instance = null;
        }
    }
}

namespace RoR2.Networking
{
    /// <summary>The game's network manager; this process is always the host (the plug-in only imports the namespace).</summary>
    public static class NetworkManagerSystem
    {
        public static bool isHost => true;
    }
}
