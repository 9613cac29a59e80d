// The tests' host: one game booted as the example boots it (the Risk of Ruina replacement, the rework and
// the scepter replacement through the stand-in chainloader), shared by every test, with the scene cleared
// between tests; and isolated runs of the example, each in a fresh load context, for other boots.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
using EntityStates;
using Host;
using RoR2;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ArbiterRework.Tests
{
    public sealed class BootedGame
    {
        public readonly StringWriter BootLog = new StringWriter();

        public BootedGame()
        {
            var session = new Session(BootLog);
            session.Boot(true, true);
            session.Close();
        }
    }

    [CollectionDefinition("game")]
    public class GameCollection : ICollectionFixture<BootedGame> { }

    /// <summary>Each test gets an empty scene, a session of its own and the events reported during it.</summary>
    [Collection("game")]
    public abstract class GameTest : IDisposable
    {
        protected readonly BootedGame Game;
        protected readonly StringWriter Output = new StringWriter();
        protected readonly Session Session;
        protected readonly List<(string kind, string text)> Events = new List<(string, string)>();
        private readonly Action<string, string> record;

        protected GameTest(BootedGame game)
        {
            Game = game;
            EngineLoop.ResetScene();
            CharacterSpawner.Stage();
            UnityEngine.Random.InitState(1);
            Session = new Session(Output);
            record = (kind, text) => Events.Add((kind, text));
            EngineLoop.reported += record;
        }

        public void Dispose()
        {
            EngineLoop.reported -= record;
            Session.Close();
        }

        protected void Run(params string[] lines)
        {
            foreach (string line in lines) Session.Execute(line);
        }

        protected IEnumerable<string> Reported(string kind) => Events.Where(e => e.kind == kind).Select(e => e.text);

        protected CharacterBody Arbiter => Session.Arbiter;
        protected CharacterBody Body(string name) => Session.Body(name);

        /// <summary>Spawns her with crits off, so every hit is exact, and gives her damage stat.</summary>
        protected float SpawnArbiter(string loadout = "")
        {
            Run(("spawn " + loadout).Trim());
            Arbiter.baseCrit = 0f;
            Arbiter.RecalculateStats();
            EngineLoop.Step();
            return Arbiter.damage;
        }

        /// <summary>The amounts of every hit the victim took, in order.</summary>
        protected float[] Hits(string victim) => Reported("damage")
            .Where(t => t.Contains(" hit " + victim + " for "))
            .Select(t => float.Parse(t.Split(" for ")[1].Split(',', ' ')[0], System.Globalization.CultureInfo.InvariantCulture))
            .ToArray();

        protected static string StateOf(CharacterBody body, string machine) =>
            EntityStateMachine.FindByCustomName(body.gameObject, machine).state.GetType().Name;

        protected static GameObject Find(string name) =>
            UnityEngine.Object.FindObjectsOfType<GameObject>().FirstOrDefault(g => g.name == name);

        protected static CharacterModel ModelOf(CharacterBody body) => body.modelLocator.modelTransform.GetComponent<CharacterModel>();

        protected static Material[] Overlays(CharacterBody body)
        {
            CharacterModel model = ModelOf(body);
            return model.currentOverlays.Take(model.activeOverlayCount).ToArray();
        }

        protected static float EmPower(Renderer renderer)
        {
            var block = new MaterialPropertyBlock();
            renderer.GetPropertyBlock(block);
            return block.GetFloat(Shader.PropertyToID("_EmPower"));
        }

        protected static Color PropertyColor(Renderer renderer, string property)
        {
            var block = new MaterialPropertyBlock();
            renderer.GetPropertyBlock(block);
            return block.GetColor(Shader.PropertyToID(property));
        }

        /// <summary>A texture's pixels, read back through a render target as the game would.</summary>
        protected static Color[] ReadBack(Texture texture)
        {
            RenderTexture target = RenderTexture.GetTemporary(texture.width, texture.height, 0, RenderTextureFormat.ARGB32, RenderTextureReadWrite.sRGB);
            Graphics.Blit(texture, target);
            RenderTexture previous = RenderTexture.active;
            RenderTexture.active = target;
            var copy = new Texture2D(texture.width, texture.height, TextureFormat.RGBA32, false, false);
            copy.ReadPixels(new Rect(0, 0, texture.width, texture.height), 0, 0);
            RenderTexture.active = previous;
            RenderTexture.ReleaseTemporary(target);
            return copy.GetPixels();
        }
    }

    /// <summary>Runs the example in a fresh load context, so its plug-ins and statics start new.</summary>
    public static class Isolated
    {
        private static readonly string[] Own = { "Game", "RiskOfRuina", "ArbiterRework", "AncientScepter", "Host" };

        /// <summary>Runs the script with the given flags; `config` is written as the config file of the plug-in `guid`.</summary>
        public static string Run(string script, string guid = null, string config = null, params string[] flags)
        {
            string dir = Path.Combine(Path.GetTempPath(), "arbiter-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "script.txt"), script);
            if (config != null)
            {
                Directory.CreateDirectory(Path.Combine(dir, "BepInEx", "config"));
                File.WriteAllText(Path.Combine(dir, "BepInEx", "config", guid + ".cfg"), config);
            }

            var context = new Context();
            var output = new StringWriter();
            string previous = Directory.GetCurrentDirectory();
            Directory.SetCurrentDirectory(dir);
            try
            {
                Assembly host = context.LoadFromAssemblyPath(Path.Combine(AppContext.BaseDirectory, "Host.dll"));
                host.GetType("Host.Program").GetMethod("Run").Invoke(null,
                    new object[] { new[] { "script.txt" }.Concat(flags).ToArray(), output });
            }
            finally
            {
                Directory.SetCurrentDirectory(previous);
                context.Unload();
                Directory.Delete(dir, true);
            }
            return output.ToString();
        }

        private sealed class Context : AssemblyLoadContext
        {
            public Context() : base(isCollectible: true) { }

            protected override Assembly Load(AssemblyName name) =>
                Own.Contains(name.Name) ? LoadFromAssemblyPath(Path.Combine(AppContext.BaseDirectory, name.Name + ".dll")) : null;
        }
    }
}
