// Stand-in for the Risk of Ruina mod's An Arbiter: builds her body prefab (stats, health, team, motor, input,
// four skill slots, "Body" and "Weapon" machines, death and stun handling, hurt box, rigged model with its
// default skin), her display prefab (her model at a tea table) and her survivor def.
using EntityStates;
using RiskOfRuinaMod.SkillStates;
using RoR2;
using RoR2.Skills;
using UnityEngine;
using UnityEngine.Networking;

namespace RiskOfRuinaMod.Modules.Survivors
{
    public static class AnArbiter
    {
        private const string Prefix = "COF_ARBITER_BODY_";

        public static SkillDef Shockwave;

        internal static void Create()
        {
            GameObject body = CreateBody();
            GameObject display = CreateDisplay(body.GetComponent<ModelLocator>().modelTransform.gameObject);
            Prefabs.RegisterSurvivor(body, display, Prefix + "NAME");
        }

        private static GameObject CreateBody()
        {
            GameObject body = Prefabs.Create("ArbiterBody");
            body.layer = LayerIndex.playerBody.intVal;
            body.AddComponent<NetworkIdentity>();

            // Other stats keep CharacterBody's defaults.
            CharacterBody characterBody = body.AddComponent<CharacterBody>();
            characterBody.baseNameToken = Prefix + "NAME";
            characterBody.baseMaxHealth = 110f;
            characterBody.baseRegen = 1f;

            CapsuleCollider capsule = body.AddComponent<CapsuleCollider>();
            capsule.radius = 0.5f;
            capsule.height = 1.82f;
            characterBody.coreTransform = body.transform;
            characterBody.aimOriginTransform = Prefabs.Child(body.transform, "AimOrigin", new Vector3(0f, 0.6f, 0f)).transform;

            HealthComponent health = body.AddComponent<HealthComponent>();
            body.AddComponent<TeamComponent>().teamIndex = TeamIndex.Player;
            body.AddComponent<CharacterMotor>();
            body.AddComponent<InputBankTest>();
            body.AddComponent<CameraTargetParams>();

            // The model sits at her feet under a base that turns her to face where she goes.
            Transform modelBase = Prefabs.Child(body.transform, "ModelBase", new Vector3(0f, -0.91f, 0f)).transform;
            body.AddComponent<CharacterDirection>().targetTransform = modelBase;
            ModelLocator locator = body.AddComponent<ModelLocator>();
            locator.modelTransform = CreateModel(modelBase, characterBody, health).transform;
            locator.modelBaseTransform = modelBase;

            // No initial state on the body machine: it starts in its main state, whatever that is by then.
            EntityStateMachine bodyMachine = body.AddComponent<EntityStateMachine>();
            bodyMachine.customName = "Body";
            bodyMachine.mainStateType = new SerializableEntityStateType(typeof(GenericCharacterMain));
            EntityStateMachine weaponMachine = body.AddComponent<EntityStateMachine>();
            weaponMachine.customName = "Weapon";
            weaponMachine.initialStateType = weaponMachine.mainStateType = new SerializableEntityStateType(typeof(Idle));
            body.AddComponent<NetworkStateMachine>().stateMachines = new[] { bodyMachine, weaponMachine };
            CharacterDeathBehavior death = body.AddComponent<CharacterDeathBehavior>();
            death.deathStateMachine = bodyMachine;
            death.deathState = new SerializableEntityStateType(typeof(GenericCharacterDeath));
            death.idleStateMachine = new[] { weaponMachine };
            SetStateOnHurt hurt = body.AddComponent<SetStateOnHurt>();
            hurt.targetStateMachine = bodyMachine;
            hurt.idleStateMachine = new[] { weaponMachine };

            SkillDef fairy = Skills.CreateSkillDef(Prefix + "PRIMARY_FAIRY", "texArbiterPrimaryIcon", typeof(FairyCombo),
                0f, InterruptPriority.Any, false, "KEYWORD_FAIRY");
            fairy.cancelSprintingOnActivation = false;
            SkillLocator skills = body.AddComponent<SkillLocator>();
            skills.primary = Skills.AddSlot(body, "Primary", fairy);
            skills.secondary = Skills.AddSlot(body, "Secondary", Skills.CreateSkillDef(Prefix + "SECONDARY_LOCK",
                "texArbiterSecondaryIcon", typeof(Lock), 10f, InterruptPriority.Skill, false, "KEYWORD_LOCK"));
            skills.utility = Skills.AddSlot(body, "Utility", Skills.CreateSkillDef(Prefix + "UTILITY_PILLARS",
                "texArbiterUtilityIcon", typeof(Pillar), 12f, InterruptPriority.Skill, false));
            Shockwave = Skills.CreateSkillDef(Prefix + "SPECIAL_SHOCKWAVE", "texArbiterSpecialIcon", typeof(ShockwaveState),
                30f, InterruptPriority.Skill, true, "KEYWORD_FEEBLE");
            skills.special = Skills.AddSlot(body, "Special", Shockwave);
            return body;
        }

        private static GameObject CreateModel(Transform modelBase, CharacterBody characterBody, HealthComponent health)
        {
            GameObject model = Prefabs.Child(modelBase, "mdlArbiter", Vector3.zero);

            Transform armature = Prefabs.Child(model.transform, "ArbiterArmature", Vector3.zero).transform;
            var bones = new Transform[ArbiterMesh.boneNames.Length];
            for (int i = 0; i < bones.Length; i++)
            {
                int parent = ArbiterMesh.boneParents[i];
                Vector3 local = ArbiterMesh.BonePosition(i) - (parent < 0 ? Vector3.zero : ArbiterMesh.BonePosition(parent));
                bones[i] = Prefabs.Child(parent < 0 ? armature : bones[parent], ArbiterMesh.boneNames[i], local).transform;
            }

            Mesh mesh = Asset.mainAssetBundle.LoadAsset<Mesh>("meshArbiter");
            Material material = Asset.mainAssetBundle.LoadAsset<Material>("matArbiter");
            SkinnedMeshRenderer renderer = Prefabs.Child(model.transform, "meshArbiter", Vector3.zero).AddComponent<SkinnedMeshRenderer>();
            renderer.sharedMesh = mesh;
            renderer.bones = bones;
            renderer.rootBone = bones[0];
            renderer.sharedMaterial = material;

            CharacterModel characterModel = model.AddComponent<CharacterModel>();
            characterModel.body = characterBody;
            characterModel.baseRendererInfos = new[] { new CharacterModel.RendererInfo { renderer = renderer, defaultMaterial = material } };
            characterModel.mainSkinnedMeshRenderer = renderer;

            model.AddComponent<ChildLocator>().transformPairs = new[]
            {
                Pair("HandR", bones[14]),
                Pair("SwingLeft", Prefabs.Child(bones[10], "SwingLeft", new Vector3(0f, -0.1f, 0.1f)).transform),
                Pair("SwingRight", Prefabs.Child(bones[14], "SwingRight", new Vector3(0f, -0.1f, 0.1f)).transform)
            };
            model.AddComponent<Animator>().layerNames = new[] { "Base Layer", "Gesture, Override" };

            GameObject hurtBoxObject = Prefabs.Child(model.transform, "HurtBox", new Vector3(0f, 0.91f, 0f));
            hurtBoxObject.layer = LayerIndex.entityPrecise.intVal;
            CapsuleCollider hurtCollider = hurtBoxObject.AddComponent<CapsuleCollider>();
            hurtCollider.radius = 0.5f;
            hurtCollider.height = 1.82f;
            HurtBox hurtBox = hurtBoxObject.AddComponent<HurtBox>();
            HurtBoxGroup hurtBoxGroup = model.AddComponent<HurtBoxGroup>();
            hurtBox.healthComponent = health;
            hurtBox.hurtBoxGroup = hurtBoxGroup;
            hurtBox.indexInGroup = 0;
            hurtBoxGroup.hurtBoxes = new[] { hurtBox };
            hurtBoxGroup.mainHurtBox = hurtBox;

            SkinDef skin = Skins.CreateSkinDef(Prefix + "DEFAULT_SKIN_NAME", Asset.mainAssetBundle.LoadAsset<Sprite>("texArbiterSkinIcon"),
                characterModel.baseRendererInfos, renderer, model);
            skin.meshReplacements = new[] { new SkinDef.MeshReplacement { renderer = renderer, mesh = mesh } };
            ModelSkinController skinController = model.AddComponent<ModelSkinController>();
            skinController.characterModel = characterModel;
            skinController.skins = new[] { skin };
            return model;
        }

        // Her model as its own prefab, seated at a tea table with a plate, wearing the same skins; props have no mesh.
        private static GameObject CreateDisplay(GameObject model)
        {
            GameObject display = Object.Instantiate(model, Prefabs.Holder);
            display.name = "ArbiterDisplay";
            display.GetComponent<CharacterModel>().body = null;
            Object.DestroyImmediate(display.GetComponent<HurtBoxGroup>());
            Object.DestroyImmediate(display.transform.Find("HurtBox").gameObject);

            Material wood = new Material(Shader.Find("Hopoo Games/Deferred/Standard")) { name = "matTeaSet" };
            wood.SetColor("_Color", new Color(0.35f, 0.22f, 0.12f));
            Transform table = Prop(display.transform, "Table", new Vector3(0f, 0f, 0.8f), new Vector3(0.9f, 0.75f, 0.7f), wood);
            Prop(display.transform, "Chair", new Vector3(0f, 0f, -0.35f), new Vector3(0.5f, 0.5f, 0.5f), wood);
            // The plate sits on the table top, undoing the table's scale.
            Prop(table, "Plate", new Vector3(0f, 1f, 0f), new Vector3(0.3f / 0.9f, 0.02f / 0.75f, 0.3f / 0.7f), wood);
            return display;
        }

        private static Transform Prop(Transform parent, string propName, Vector3 position, Vector3 scale, Material material)
        {
            GameObject prop = Prefabs.Child(parent, propName, position);
            prop.transform.localScale = scale;
            prop.AddComponent<MeshRenderer>().sharedMaterial = material;
            return prop.transform;
        }

        private static ChildLocator.NameTransformPair Pair(string childName, Transform transform) =>
            new ChildLocator.NameTransformPair { name = childName, transform = transform };
    }
}
