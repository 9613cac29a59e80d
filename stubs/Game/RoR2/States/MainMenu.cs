// Stand-in for the game's title screen controller (its Start runs through the On hook chain) and for the
// RoR2.Networking namespace. MainMenuController.Open() is the stand-in entry point that opens the title scene.
using UnityEngine;

namespace RoR2.UI.MainMenu
{
    public class MainMenuController : MonoBehaviour
    {
        private static MainMenuController instance;

        /// <summary>Stand-in entry point: replaces the title scene object "MainMenu"; its Start runs on the next step.</summary>
        public static MainMenuController Open()
        {
            if (instance) DestroyImmediate(instance.gameObject);
            return instance = new GameObject("MainMenu").AddComponent<MainMenuController>();
        }

        private void Start() => On.RoR2.UI.MainMenu.MainMenuController.InvokeStart(this);

        internal void StartCore() => EngineLoop.Report("info", "Title screen opened");
    }
}

namespace RoR2.Networking
{
    // The plug-in only imports the namespace.
    public static class NetworkManagerSystem
    {
    }
}
