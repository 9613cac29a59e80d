// Stand-in for the generated hook assembly (On.*) of the game methods the plug-in hooks, and for MonoMod's
// RuntimeDetour namespace. Each hook event builds a chain: the last-added hook is outermost and the
// innermost orig runs the game's own method.
using System.Collections.Generic;

namespace On.RoR2
{
    public static class GenericSkill
    {
        public delegate bool orig_ExecuteIfReady(global::RoR2.GenericSkill self);
        public delegate bool hook_ExecuteIfReady(orig_ExecuteIfReady orig, global::RoR2.GenericSkill self);

        private static readonly List<hook_ExecuteIfReady> executeIfReady = new List<hook_ExecuteIfReady>();

        public static event hook_ExecuteIfReady ExecuteIfReady
        {
            add { if (value != null) executeIfReady.Add(value); }
            remove { executeIfReady.Remove(value); }
        }

        internal static bool InvokeExecuteIfReady(global::RoR2.GenericSkill self)
        {
            orig_ExecuteIfReady chain = s => s.ExecuteIfReadyCore();
            foreach (hook_ExecuteIfReady hook in executeIfReady.ToArray())
            {
                orig_ExecuteIfReady inner = chain;
                chain = s => hook(inner, s);
            }
            return chain(self);
        }
    }

    public static class CharacterModel
    {
        public delegate void orig_UpdateOverlays(global::RoR2.CharacterModel self);
        public delegate void hook_UpdateOverlays(orig_UpdateOverlays orig, global::RoR2.CharacterModel self);

        private static readonly List<hook_UpdateOverlays> updateOverlays = new List<hook_UpdateOverlays>();

        public static event hook_UpdateOverlays UpdateOverlays
        {
            add { if (value != null) updateOverlays.Add(value); }
            remove { updateOverlays.Remove(value); }
        }

        internal static void InvokeUpdateOverlays(global::RoR2.CharacterModel self)
        {
            orig_UpdateOverlays chain = s => s.UpdateOverlaysCore();
            foreach (hook_UpdateOverlays hook in updateOverlays.ToArray())
            {
                orig_UpdateOverlays inner = chain;
                chain = s => hook(inner, s);
            }
            chain(self);
        }
    }
}

namespace On.RoR2.UI.MainMenu
{
    public static class MainMenuController
    {
        public delegate void orig_Start(global::RoR2.UI.MainMenu.MainMenuController self);
        public delegate void hook_Start(orig_Start orig, global::RoR2.UI.MainMenu.MainMenuController self);

        private static readonly List<hook_Start> start = new List<hook_Start>();

        public static event hook_Start Start
        {
            add { if (value != null) start.Add(value); }
            remove { start.Remove(value); }
        }

        internal static void InvokeStart(global::RoR2.UI.MainMenu.MainMenuController self)
        {
            orig_Start chain = s => s.StartCore();
            foreach (hook_Start hook in start.ToArray())
            {
                orig_Start inner = chain;
                chain = s => hook(inner, s);
            }
            chain(self);
        }
    }
}

namespace MonoMod.RuntimeDetour
{
    /// <summary>Ordering settings a detour can carry (the plug-in only imports the namespace).</summary>
    public class DetourConfig
    {
        public string Id;
        public int Priority;

        public DetourConfig(string id, int priority = 0)
        {
            Id = id;
            Priority = priority;
        }
    }
}
