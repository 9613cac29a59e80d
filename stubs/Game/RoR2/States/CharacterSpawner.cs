// Stand-in for the game's stage and spawning (the director, masters and loadouts): the ground, a body from
// its prefab with team, skin and skill variants, a plain body of any team, and a plain projectile.
// Positions given here are where the body's feet go.
using EntityStates;
using RoR2.Projectile;
using UnityEngine;

namespace RoR2
{
    public static class CharacterSpawner
    {
        private static GameObject ground;

        /// <summary>The ground, created once: a large box on the world layer whose top is at y = 0.</summary>
        public static GameObject Stage()
        {
            if (ground) return ground;
            ground = new GameObject("Ground") { layer = LayerIndex.world.intVal };
            ground.transform.position = new Vector3(0f, -5f, 0f);
            ground.AddComponent<BoxCollider>().size = new Vector3(2000f, 10f, 2000f);
            return ground;
        }

        /// <summary>A live copy of the body prefab with its team, skin and the family variant for each slot (primary first).</summary>
        public static CharacterBody Spawn(GameObject bodyPrefab, Vector3 position, TeamIndex team, uint skinIndex, int[] variantBySlot)
        {
            if (!bodyPrefab) return null;
            GameObject instance = Object.Instantiate(bodyPrefab, position, Quaternion.identity);
            CharacterBody body = instance.GetComponent<CharacterBody>();
            TeamComponent teamComponent = instance.GetComponent<TeamComponent>();
            if (teamComponent) teamComponent.teamIndex = team;
            if (body)
            {
                body.skinIndex = skinIndex;
                body.transform.position += position - body.footPosition;
            }

            SkillLocator skills = instance.GetComponent<SkillLocator>();
            if (skills && variantBySlot != null)
            {
                for (int slot = 0; slot < variantBySlot.Length && slot <= (int)SkillSlot.Special; slot++)
                {
                    GenericSkill skill = skills.GetSkill((SkillSlot)slot);
                    var variants = skill && skill.skillFamily ? skill.skillFamily.variants : null;
                    int index = variantBySlot[slot];
                    if (variants != null && index >= 0 && index < variants.Length && variants[index].skillDef)
                        skill.SetBaseSkill(variants[index].skillDef);
                }
            }
            ReportSpawn(instance, team);
            return body;
        }

        /// <summary>A plain body with the usual components, a hurt box, a model with one renderer and a "Body" machine.</summary>
        public static CharacterBody SpawnPlain(string name, Vector3 position, TeamIndex team, float maxHealth)
        {
            var go = new GameObject(name);
            go.SetActive(false);
            go.layer = LayerIndex.GetAppropriateLayerForTeam(team).intVal;
            go.transform.position = position + Vector3.up;

            CharacterBody body = go.AddComponent<CharacterBody>();
            body.baseNameToken = name;
            body.baseMaxHealth = maxHealth;
            HealthComponent health = go.AddComponent<HealthComponent>();
            go.AddComponent<TeamComponent>().teamIndex = team;
            go.AddComponent<CharacterMotor>();
            go.AddComponent<CharacterDirection>();
            go.AddComponent<InputBankTest>();
            CapsuleCollider hull = go.AddComponent<CapsuleCollider>();
            hull.radius = 0.5f;
            hull.height = 2f;

            var hurtBoxObject = new GameObject("HurtBox") { layer = LayerIndex.entityPrecise.intVal };
            hurtBoxObject.transform.SetParent(go.transform, false);
            CapsuleCollider hurtCollider = hurtBoxObject.AddComponent<CapsuleCollider>();
            hurtCollider.radius = 0.5f;
            hurtCollider.height = 2f;
            HurtBox hurtBox = hurtBoxObject.AddComponent<HurtBox>();
            hurtBox.healthComponent = health;
            hurtBox.indexInGroup = 0;
            HurtBoxGroup group = go.AddComponent<HurtBoxGroup>();
            group.hurtBoxes = new[] { hurtBox };
            group.mainHurtBox = hurtBox;
            hurtBox.hurtBoxGroup = group;

            var model = new GameObject("mdl" + name);
            model.transform.SetParent(go.transform, false);
            model.transform.localPosition = Vector3.down;
            var mesh = new GameObject(name + "Mesh");
            mesh.transform.SetParent(model.transform, false);
            mesh.AddComponent<MeshFilter>();
            MeshRenderer renderer = mesh.AddComponent<MeshRenderer>();
            var material = new Material(Shader.Find("Hopoo Games/Deferred/Standard")) { name = "mat" + name };
            renderer.sharedMaterial = material;
            CharacterModel characterModel = model.AddComponent<CharacterModel>();
            characterModel.body = body;
            characterModel.baseRendererInfos = new[]
            {
                new CharacterModel.RendererInfo { renderer = renderer, defaultMaterial = material }
            };
            ModelLocator locator = go.AddComponent<ModelLocator>();
            locator.modelTransform = model.transform;
            locator.modelBaseTransform = model.transform;

            EntityStateMachine machine = go.AddComponent<EntityStateMachine>();
            machine.customName = "Body";
            machine.mainStateType = new SerializableEntityStateType(typeof(GenericCharacterMain));
            go.AddComponent<SetStateOnHurt>().targetStateMachine = machine;
            go.AddComponent<CharacterDeathBehavior>().deathStateMachine = machine;

            go.SetActive(true);
            ReportSpawn(go, team);
            return body;
        }

        /// <summary>The vanilla plain projectile at the position, of the given team, with no owner.</summary>
        public static GameObject SpawnProjectile(TeamIndex team, Vector3 position)
        {
            GameObject prefab = LegacyResourcesAPI.Load<GameObject>("Prefabs/Projectiles/PlainProjectile");
            if (!prefab) return null;
            GameObject projectile = Object.Instantiate(prefab, position, Quaternion.identity);
            TeamFilter filter = projectile.GetComponent<TeamFilter>();
            if (filter) filter.teamIndex = team;
            EngineLoop.Report("projectile", projectile.name + " placed at " + Format(position) + ", team " + team);
            return projectile;
        }

        private static void ReportSpawn(GameObject go, TeamIndex team)
        {
            CharacterBody body = go.GetComponent<CharacterBody>();
            Vector3 feet = body ? body.footPosition : go.transform.position;
            EngineLoop.Report("spawn", go.name + " at " + Format(feet) + ", team " + team);
        }

        private static string Format(Vector3 p) => "(" + p.x.ToString("F1") + ", " + p.y.ToString("F1") + ", " + p.z.ToString("F1") + ")";
    }
}
