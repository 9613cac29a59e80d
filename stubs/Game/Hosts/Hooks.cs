// Stand-in for the generated hook assembly (On.*) of the game methods the plug-in hooks, and for MonoMod's
// RuntimeDetour namespace. Each hook event builds a chain: the last-added hook is outermost and the
// innermost orig runs the game's own method.
using System;
using System.Linq;

namespace On
{
    internal static class HookChain
    {
        internal static TOrig Build<THook, TOrig>(THook hooks, TOrig core, Func<TOrig, THook, TOrig> wrap) where THook : Delegate =>
            (hooks?.GetInvocationList() ?? Array.Empty<Delegate>()).Cast<THook>().Aggregate(core, wrap);
    }
}

namespace On.RoR2
{
    public static class GenericSkill
    {
        public delegate bool orig_ExecuteIfReady(global::RoR2.GenericSkill self);
        public delegate bool hook_ExecuteIfReady(orig_ExecuteIfReady orig, global::RoR2.GenericSkill self);

        public static event hook_ExecuteIfReady ExecuteIfReady;

        internal static bool InvokeExecuteIfReady(global::RoR2.GenericSkill self) => HookChain.Build(ExecuteIfReady,
            (orig_ExecuteIfReady)(s => s.ExecuteIfReadyCore()), (inner, hook) => s => hook(inner, s))(self);
    }

    public static class CharacterModel
    {
        public delegate void orig_UpdateOverlays(global::RoR2.CharacterModel self);
        public delegate void hook_UpdateOverlays(orig_UpdateOverlays orig, global::RoR2.CharacterModel self);

        public static event hook_UpdateOverlays UpdateOverlays;

        internal static void InvokeUpdateOverlays(global::RoR2.CharacterModel self) => HookChain.Build(UpdateOverlays,
            (orig_UpdateOverlays)(s => s.UpdateOverlaysCore()), (inner, hook) => s => hook(inner, s))(self);
    }
}

namespace On.RoR2.UI.MainMenu
{
    public static class MainMenuController
    {
        public delegate void orig_Start(global::RoR2.UI.MainMenu.MainMenuController self);
        public delegate void hook_Start(orig_Start orig, global::RoR2.UI.MainMenu.MainMenuController self);

        public static event hook_Start Start;

        internal static void InvokeStart(global::RoR2.UI.MainMenu.MainMenuController self) => HookChain.Build(Start,
            (orig_Start)(s => s.StartCore()), (inner, hook) => s => hook(inner, s))(self);
    }
}

namespace MonoMod.RuntimeDetour
{
    // The plug-in only imports the namespace.
    public class DetourConfig
    {
    }
}
