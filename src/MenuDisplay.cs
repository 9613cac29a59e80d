/*
 * Seats An Arbiter at her tea table on the title screen. Hook adds a handler to the title screen
 * controller's start, so each time the title screen opens her survivor display (found by her body
 * prefab, as ArbiterSetup finds her survivor def) is placed at a fixed spot of the title scene wearing
 * her default skin, which lets SeatedRig seat her coat. A display left from an earlier opening is
 * removed first, so there is only ever one.
 */
using RoR2;
using UnityEngine;

namespace ArbiterRework
{
    internal static class MenuDisplay
    {
        // Beside the title scene's centre, turned toward the camera.
        private static readonly Vector3 Position = new Vector3(2.5f, 0f, 6f);
        private static readonly Quaternion Rotation = Quaternion.Euler(0f, 200f, 0f);

        private static GameObject display;

        internal static void Hook()
        {
            On.RoR2.UI.MainMenu.MainMenuController.Start += (orig, self) =>
            {
                orig(self);
                Show(self.transform);
            };
        }

        private static void Show(Transform scene)
        {
            GameObject body = ArbiterSetup.FindArbiterBody();
            SurvivorDef def = System.Linq.Enumerable.FirstOrDefault(RiskOfRuinaMod.Modules.Prefabs.survivorDefinitions,
                s => s && s.bodyPrefab == body);
            if (!body || !def || !def.displayPrefab)
            {
                return;
            }

            if (display)
            {
                Object.Destroy(display);
            }

            // Parented to the title scene, so it goes when the title screen does.
            display = Object.Instantiate(def.displayPrefab, Position, Rotation);
            display.name = "ArbiterMenuDisplay";
            display.transform.SetParent(scene, true);

            // The default skin, applied as TeaTimeVisual applies the body's skin.
            ModelSkinController skinController = display.GetComponent<ModelSkinController>();
            if (skinController && skinController.skins != null && skinController.skins.Length > 0)
            {
                skinController.ApplySkin(0);
            }
        }
    }
}
