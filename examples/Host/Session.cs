// One scripted session of the game: loads the plug-ins, keeps the named bodies and runs each command.
// The game's rules live in the stand-ins; this only parses, drives the loop and prints.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using BepInEx.Bootstrap;
using EntityStates;
using RoR2;
using RoR2.ContentManagement;
using RoR2.UI.MainMenu;
using UnityEngine;

namespace Host
{
    /// <summary>
    /// Keeps the bodies the script has spawned by name and turns each script line into calls on the
    /// game. The constructor subscribes to EngineLoop.reported and Close unsubscribes, so a session
    /// that is never closed keeps writing events to output. Boot has to run before commands that
    /// look up An Arbiter's prefab; without it, Spawn and Skins report that she is not loaded.
    /// </summary>
    public class Session
    {
        private readonly TextWriter output;
        /// <summary>
        /// Names are matched ignoring case, so "enemy Lemurian ..." and "kill lemurian" reach the
        /// same entry. Spawning under a name already in use replaces the entry, and the earlier
        /// body can no longer be reached by name.
        /// </summary>
        private readonly Dictionary<string, CharacterBody> bodies = new Dictionary<string, CharacterBody>(StringComparer.OrdinalIgnoreCase);
        private readonly Action<string, string> listener;

        public Session(TextWriter output)
        {
            this.output = output;
            // Each event the game reports is printed with the game time to two decimals, e.g.
            // "[1.50] skill: ...".
            listener = (kind, text) => output.WriteLine($"[{Time.time:F2}] {kind}: {text}");
            EngineLoop.reported += listener;
        }

        /// <summary>The body the script spawned as An Arbiter, if any.</summary>
        public CharacterBody Arbiter => Body("Arbiter");

        /// <summary>
        /// Gives null both for a name never spawned and for a body that has since been destroyed,
        /// because Unity's bool conversion is false for a destroyed object. So a destroyed Arbiter
        /// makes Player throw, as if she had never been spawned.
        /// </summary>
        public CharacterBody Body(string name) => bodies.TryGetValue(name, out CharacterBody body) && body ? body : null;

        /// <summary>
        /// The plug-ins load in this order: replacement, rework, then scepter. The printed list
        /// holds only those whose Instance was set. Content is loaded after every plug-in has
        /// loaded, and the stage is set up last.
        /// </summary>
        public void Boot(bool ruina, bool scepter)
        {
            var plugins = new List<Assembly>();
            if (ruina) plugins.Add(Assembly.Load("RiskOfRuina"));
            plugins.Add(Assembly.Load("ArbiterRework"));
            if (scepter) plugins.Add(Assembly.Load("AncientScepter"));
            Chainloader.LoadPlugins(plugins);
            output.WriteLine("plug-ins: " + string.Join(", ", Chainloader.PluginInfos.Values
                .Where(p => p.Instance != null).Select(p => p.Metadata.GUID)));
            ContentManager.LoadContent();
            CharacterSpawner.Stage();
        }

        public void Close() => EngineLoop.reported -= listener;

        public void Execute(string line)
        {
            // A null separator splits on any whitespace, and RemoveEmptyEntries drops the gaps, so
            // "  wait   2" gives ["wait", "2"]. Run skips lines that are blank after the comment
            // is cut, so words has at least one entry when called from there.
            string[] words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            string[] args = words.Skip(1).ToArray();
            // The command word is matched ignoring case. The arguments are every word after it.
            switch (words[0].ToLowerInvariant())
            {
                // Opens the title screen and advances the loop one step.
                case "title": MainMenuController.Open(); EngineLoop.Step(); break;
                case "spawn": Spawn(args); break;
                case "enemy": SpawnPlain(args, TeamIndex.Monster); break;
                case "ally": SpawnPlain(args, TeamIndex.Player); break;
                case "projectile": Projectile(args); break;
                case "press": Press(args); break;
                case "jump": Player().inputBank.jump.PushState(OnOff(args)); break;
                case "sprint": Player().inputBank.sprint.PushState(OnOff(args)); break;
                case "aim": Aim(args); break;
                case "move": Player().inputBank.moveVector = Vector(args, 0); break;
                case "barrier": Player().healthComponent.AddBarrier(Number(args, 0)); break;
                case "scepter": GiveScepter(); break;
                case "kill": Kill(args); break;
                case "wait": EngineLoop.Run(Number(args, 0)); break;
                case "status": Status(); break;
                case "scene": Scene(); break;
                case "tokens": Tokens(); break;
                case "content": Content(); break;
                case "skins": Skins(); break;
                default: throw new CommandException("unknown command '" + words[0] + "'");
            }
        }

        /// <summary>
        /// Every command that drives the player's inputs goes through here. So does kill, which
        /// uses her as the attacker.
        /// </summary>
        private CharacterBody Player() => Arbiter ?? throw new CommandException("no An Arbiter: use 'spawn' first");

        /// <summary>
        /// Reads its arguments as key and value pairs: "spawn skin 2 special 1" gives skin 2 and
        /// variants [0, 0, 0, 1]. The primary and secondary variants are always 0.
        /// </summary>
        private void Spawn(string[] args)
        {
            GameObject prefab = BodyCatalog.FindBodyPrefab("ArbiterBody");
            if (!prefab) throw new CommandException("An Arbiter is not loaded");
            uint skin = 0;
            int[] variants = new int[4];
            for (int i = 0; i < args.Length; i += 2)
            {
                // The number is parsed before the key is looked at. So "spawn skin" fails with
                // "expected a number at argument 2" rather than a key error. The cast truncates,
                // so "skin 1.7" gives 1, and a negative skin wraps when cast to uint.
                int value = (int)Number(args, i + 1);
                switch (args[i].ToLowerInvariant())
                {
                    case "skin": skin = (uint)value; break;
                    case "utility": variants[2] = value; break;
                    case "special": variants[3] = value; break;
                    default: throw new CommandException("spawn takes skin N, utility N and special N, not '" + args[i] + "'");
                }
            }
            // Always spawns at the origin on the player team, under the fixed name "Arbiter", so a
            // second spawn replaces the first entry.
            bodies["Arbiter"] = CharacterSpawner.Spawn(prefab, Vector3.zero, TeamIndex.Player, skin, variants);
        }

        private void SpawnPlain(string[] args, TeamIndex team)
        {
            // For example, "enemy Lemurian 10 0 5" gives 500 health at (10, 0, 5), and a fifth
            // number sets the health. Words after the fifth are ignored.
            if (args.Length < 4) throw new CommandException("expected NAME X Y Z [HP]");
            float hp = args.Length > 4 ? Number(args, 4) : 500f;
            bodies[args[0]] = CharacterSpawner.SpawnPlain(args[0], Vector(args, 1), team, hp);
        }

        private void Projectile(string[] args)
        {
            // Enum.TryParse with ignoreCase accepts "monster". It also accepts a plain number such
            // as "7", even when no TeamIndex member has that value.
            if (args.Length < 4 || !Enum.TryParse(args[0], true, out TeamIndex team))
                throw new CommandException("expected TEAM X Y Z with TEAM one of " + string.Join(", ", Enum.GetNames(typeof(TeamIndex))));
            CharacterSpawner.SpawnProjectile(team, Vector(args, 1));
        }

        private void Press(string[] args)
        {
            // A missing slot becomes "", which fails the check below.
            string slot = args.Length > 0 ? args[0].ToLowerInvariant() : "";
            if (!new[] { "primary", "secondary", "utility", "special" }.Contains(slot))
                throw new CommandException("press takes primary, secondary, utility or special");
            InputBankTest input = Player().inputBank;
            // The button is held down for exactly one Step. The release is pushed after that step,
            // with no further step here.
            Push(input, slot, true);
            EngineLoop.Step();
            Push(input, slot, false);
        }

        private static void Push(InputBankTest input, string slot, bool down)
        {
            // The slot has already been checked by Press, so the default case can only be
            // "special".
            switch (slot)
            {
                case "primary": input.skill1.PushState(down); break;
                case "secondary": input.skill2.PushState(down); break;
                case "utility": input.skill3.PushState(down); break;
                default: input.skill4.PushState(down); break;
            }
        }

        private void Aim(string[] args)
        {
            InputBankTest input = Player().inputBank;
            // "aim 0 0 2" becomes (0, 0, 1). A zero vector stays zero when normalized, which the
            // next line catches.
            Vector3 direction = Vector(args, 0).normalized;
            if (direction == Vector3.zero) throw new CommandException("aim needs a direction");
            input.aimDirection = direction;
        }

        private void GiveScepter()
        {
            // Checks only that the plug-in's GUID is registered, not that its instance was
            // created.
            if (!Chainloader.PluginInfos.ContainsKey("com.DestroyedClone.AncientScepter"))
                throw new CommandException("the scepter mod is not loaded (run with --scepter)");
            AncientScepter.AncientScepterItem.Give(Player());
        }

        private void Kill(string[] args)
        {
            // The target is checked before the player, so an unknown name is reported even when no
            // Arbiter exists. A known target still needs her, because she is the attacker.
            CharacterBody target = args.Length > 0 ? Body(args[0]) : null;
            if (!target) throw new CommandException("no body named '" + (args.Length > 0 ? args[0] : "") + "'");
            CharacterBody player = Player();
            // The 1e9 damage, with An Arbiter as attacker and inflictor, kills through any normal
            // health. It is credited to her, so her on-kill effects take part.
            target.healthComponent.TakeDamage(new DamageInfo
            {
                attacker = player.gameObject,
                inflictor = player.gameObject,
                damage = 1e9f,
                position = target.corePosition,
                procCoefficient = 1f
            });
        }

        /// <summary>
        /// Prints the bodies in dictionary order. A destroyed body shows as "gone" and its details
        /// are skipped.
        /// </summary>
        private void Status()
        {
            foreach (KeyValuePair<string, CharacterBody> pair in bodies)
            {
                CharacterBody body = pair.Value;
                if (!body)
                {
                    output.WriteLine($"{pair.Key}: gone");
                    continue;
                }
                HealthComponent health = body.healthComponent;
                output.WriteLine($"{pair.Key}: health {health.health:F1}/{health.fullHealth:F1} barrier {health.barrier:F1} armor {body.armor:F1}"
                    + $" at {body.transform.position} {(health.alive ? "alive" : "dead")}");
                // Distinct lists each buff def once, with its stack count, e.g. "Fairy x3".
                output.WriteLine("  buffs: " + string.Join(", ", body.activeBuffDefs.Distinct().Select(b => b.name + " x" + body.GetBuffCount(b))));
                DotController dots = body.GetComponent<DotController>();
                // Stacks are grouped by dot type, so three bleed stacks print as one entry with
                // x3.
                if (dots) output.WriteLine("  dots: " + string.Join(", ", dots.dotStackList.GroupBy(s => s.dotIndex).Select(g => DotController.GetDotName(g.Key) + " x" + g.Count())));
                // Each state machine is printed with the type name of its current state, or
                // "none".
                output.WriteLine("  machines: " + string.Join(", ", body.GetComponents<EntityStateMachine>()
                    .Select(m => m.customName + "=" + (m.state != null ? m.state.GetType().Name : "none"))));
                SkillLocator skills = body.skillLocator;
                if (skills)
                    output.WriteLine("  skills: " + string.Join(", ", new[] { skills.primary, skills.secondary, skills.utility, skills.special }
                        .Where(s => s).Select(s => (s.skillDef ? s.skillDef.skillNameToken : "none") + " " + s.stock + "/" + s.maxStock)));
                Transform model = body.modelLocator ? body.modelLocator.modelTransform : null;
                if (!model) continue;
                CharacterModel characterModel = model.GetComponent<CharacterModel>();
                SkinnedMeshRenderer coat = characterModel ? characterModel.mainSkinnedMeshRenderer : null;
                output.WriteLine($"  skin {body.skinIndex}, coat mesh {(coat && coat.sharedMesh ? coat.sharedMesh.name : "none")}"
                    + $", overlays [{(characterModel ? string.Join(", ", characterModel.currentOverlays.Take(characterModel.activeOverlayCount).Select(m => m ? m.name : "")) : "")}]");
                Animator animator = model.GetComponent<Animator>();
                if (animator)
                    output.WriteLine("  animator: " + string.Join(", ", animator.layerNames.Select((n, i) => n + "=" + animator.GetCurrentStateName(i))));
            }
        }

        private void Scene()
        {
            // Walks every transform under each root of the active scene, inactive ones included
            // because of the true argument. Each line gives the full path from the root.
            foreach (GameObject root in UnityEngine.SceneManagement.SceneManager.GetActiveScene().GetRootGameObjects())
                foreach (Transform t in root.GetComponentsInChildren<Transform>(true))
                {
                    string path = t.name;
                    // Builds the path by walking up the parents, e.g. "Root/Model/Coat".
                    for (Transform p = t.parent; p != null; p = p.parent) path = p.name + "/" + path;
                    var parts = new List<string>();
                    foreach (Component c in t.gameObject.GetComponents<Component>())
                    {
                        if (c is Transform) continue;
                        string part = c.GetType().Name;
                        // Particle systems add their start colour and live particle count.
                        // Renderers add their material, their skinned mesh if any, and "off" when
                        // disabled.
                        if (c is ParticleSystem ps) part += $"(start {ps.main.startColor.color}, {ps.particleCount} particles)";
                        else if (c is Renderer r) part += $"({(r.sharedMaterial ? r.sharedMaterial.name : "no material")}"
                            + $"{(r is SkinnedMeshRenderer skinned && skinned.sharedMesh ? ", mesh " + skinned.sharedMesh.name : "")}{(r.enabled ? "" : ", off")})";
                        parts.Add(part);
                    }
                    output.WriteLine($"{path} [{(t.gameObject.activeInHierarchy ? "active" : "inactive")}] {string.Join(", ", parts)}");
                }
        }

        private void Tokens()
        {
            // Ordinal sorting keeps the order independent of the culture. Line breaks are escaped
            // so each token stays on one output line.
            foreach (string token in Language.GetAllTokens().OrderBy(t => t, StringComparer.Ordinal))
                output.WriteLine(token + " = " + Language.GetString(token).Replace("\n", "\\n").Replace("\r", ""));
        }

        private void Content()
        {
            // Lists what each loaded content pack registered, by name or token.
            foreach (ContentPack pack in ContentManager.loadedContentPacks)
            {
                output.WriteLine("pack " + pack.identifier);
                output.WriteLine("  states: " + string.Join(", ", pack.entityStateTypes.Select(t => t.Name)));
                output.WriteLine("  skills: " + string.Join(", ", pack.skillDefs.Select(s => s.skillNameToken)));
                output.WriteLine("  buffs: " + string.Join(", ", pack.buffDefs.Select(b => b.name)));
                output.WriteLine("  sounds: " + string.Join(", ", pack.networkSoundEventDefs.Select(s => s.eventName)));
                output.WriteLine("  projectiles: " + string.Join(", ", pack.projectilePrefabs.Select(p => p.name)));
                output.WriteLine("  bodies: " + string.Join(", ", pack.bodyPrefabs.Select(p => p.name)));
            }
        }

        private void Skins()
        {
            // Reads the prefab, not a spawned body, so it works before any spawn.
            GameObject prefab = BodyCatalog.FindBodyPrefab("ArbiterBody");
            Transform model = prefab ? prefab.GetComponent<ModelLocator>().modelTransform : null;
            ModelSkinController controller = model ? model.GetComponent<ModelSkinController>() : null;
            if (!controller) throw new CommandException("An Arbiter is not loaded");
            for (int i = 0; i < controller.skins.Length; i++)
            {
                SkinDef skin = controller.skins[i];
                Sprite icon = skin.icon;
                // Shows only the first renderer info's default material. Its texture and colour
                // properties are listed below.
                Material material = skin.rendererInfos.Length > 0 ? skin.rendererInfos[0].defaultMaterial : null;
                output.WriteLine($"skin {i}: {skin.nameToken} = {Language.GetString(skin.nameToken)}, icon {(icon ? icon.texture.width + "x" + icon.texture.height : "none")}, material {(material ? material.name : "none")}");
                if (!material) continue;
                foreach (string name in material.GetTexturePropertyNames())
                {
                    Texture texture = material.GetTexture(name);
                    output.WriteLine($"  {name}: {(texture ? texture.name + " " + texture.width + "x" + texture.height : "none")}");
                }
                foreach (string name in material.GetColorPropertyNames())
                    output.WriteLine($"  {name}: {material.GetColor(name)}");
            }
        }

        private static bool OnOff(string[] args)
        {
            // Needs exactly one argument, written in lower case, so "On" or "on now" is rejected.
            if (args.Length == 1 && (args[0] == "on" || args[0] == "off")) return args[0] == "on";
            throw new CommandException("expected on or off");
        }

        private static float Number(string[] args, int index)
        {
            // The invariant culture makes "1.5" parse whatever the machine's locale.
            // NumberStyles.Float allows a sign and exponents such as "1e9", but not thousands
            // separators. A missing argument gives the same error, with the position counted from
            // 1 after the command word.
            if (index >= args.Length || !float.TryParse(args[index], NumberStyles.Float, CultureInfo.InvariantCulture, out float value))
                throw new CommandException("expected a number at argument " + (index + 1));
            return value;
        }

        /// <summary>
        /// Reads three numbers in a row from index, so "enemy A 1 2 3" reads its position from
        /// indexes 1 to 3.
        /// </summary>
        private static Vector3 Vector(string[] args, int index) =>
            new Vector3(Number(args, index), Number(args, index + 1), Number(args, index + 2));
    }
}
