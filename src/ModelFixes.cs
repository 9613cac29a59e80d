/*
 * Fixes to how the game draws An Arbiter's model. HookBarrierShell hooks the character model's overlay
 * update so that the game's barrier shell is left off her model: her trim glow (BarrierGlow) shows her
 * barrier instead. She is recognised by her body's name token, as ReworkPlugin does; every other body
 * keeps its shell.
 */
using RoR2;

namespace ArbiterRework
{
    internal static class ModelFixes
    {
        internal static void HookBarrierShell()
        {
            On.RoR2.CharacterModel.UpdateOverlays += (orig, self) =>
            {
                // The game builds the overlay list first; the shell is then taken back out of it.
                orig(self);
                if (!self || !self.body || self.body.baseNameToken != "COF_ARBITER_BODY_NAME" || !CharacterModel.barrierMaterial)
                {
                    return;
                }

                int kept = 0;
                for (int i = 0; i < self.activeOverlayCount; i++)
                {
                    if (self.currentOverlays[i] != CharacterModel.barrierMaterial)
                    {
                        self.currentOverlays[kept++] = self.currentOverlays[i];
                    }
                }
                for (int i = kept; i < self.activeOverlayCount; i++)
                {
                    self.currentOverlays[i] = null;
                }
                self.activeOverlayCount = kept;
            };
        }
    }
}
