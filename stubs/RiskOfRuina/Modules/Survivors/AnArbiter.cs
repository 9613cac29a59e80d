// Stand-in for the Risk of Ruina mod's An Arbiter: builds her body prefab (stats, health, team, motor, input,
// four skill slots, "Body" and "Weapon" machines, death and stun handling, hurt box, rigged model with its
// default skin), her display prefab (her model at a tea table) and her survivor def.
using EntityStates;
using RiskOfRuinaMod.SkillStates;
using RoR2;
using RoR2.Skills;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Rendering;

namespace RiskOfRuinaMod.Modules.Survivors
{
    public static class AnArbiter
    {
        public const string BodyName = "ArbiterBody";
        public const string Prefix = "COF_ARBITER_BODY_";

        public static GameObject bodyPrefab;
        public static GameObject displayPrefab;

        public static SkillDef FairyCombo;
        public static SkillDef Lock;
        public static SkillDef Pillar;
        public static SkillDef Shockwave;

        internal static readonly Color bodyColor = new Color(0.85f, 0.7f, 0.25f);

        internal static void Create()
        {
            if (bodyPrefab)
            {
                return;
            }
            bodyPrefab = CreateBody();
            displayPrefab = CreateDisplay(bodyPrefab.GetComponent<ModelLocator>().modelTransform.gameObject);
            Prefabs.RegisterSurvivor(bodyPrefab, displayPrefab, Prefix + "NAME", bodyColor);
        }

        private static GameObject CreateBody()
        {
            GameObject body = Prefabs.Create(BodyName);
            body.layer = LayerIndex.playerBody.intVal;
            body.AddComponent<NetworkIdentity>();

            CharacterBody characterBody = body.AddComponent<CharacterBody>();
            characterBody.baseNameToken = Prefix + "NAME";
            characterBody.subtitleNameToken = Prefix + "SUBTITLE";
            characterBody.bodyColor = bodyColor;
            characterBody.baseMaxHealth = 110f;
            characterBody.levelMaxHealth = 33f;
            characterBody.baseRegen = 1f;
            characterBody.levelRegen = 0.2f;
            characterBody.baseDamage = 12f;
            characterBody.levelDamage = 2.4f;
            characterBody.baseAttackSpeed = 1f;
            characterBody.baseMoveSpeed = 7f;
            characterBody.baseArmor = 0f;
            characterBody.baseJumpPower = 15f;
            characterBody.baseJumpCount = 1;
            characterBody.baseCrit = 1f;

            CapsuleCollider capsule = body.AddComponent<CapsuleCollider>();
            capsule.center = Vector3.zero;
            capsule.radius = 0.5f;
            capsule.height = 1.82f;
            characterBody.coreTransform = body.transform;
            characterBody.aimOriginTransform = Prefabs.Child(body.transform, "AimOrigin", new Vector3(0f, 0.6f, 0f)).transform;

            HealthComponent health = body.AddComponent<HealthComponent>();
            TeamComponent team = body.AddComponent<TeamComponent>();
            team.teamIndex = TeamIndex.Player;
            body.AddComponent<CharacterMotor>();
            body.AddComponent<InputBankTest>();
            CharacterCameraParams cameraParams = ScriptableObject.CreateInstance<CharacterCameraParams>();
            cameraParams.name = "ccpArbiter";
            body.AddComponent<CameraTargetParams>().cameraParams = cameraParams;

            // The model sits at her feet under a base that turns her to face where she goes.
            Transform modelBase = Prefabs.Child(body.transform, "ModelBase", new Vector3(0f, -0.91f, 0f)).transform;
            CharacterDirection direction = body.AddComponent<CharacterDirection>();
            direction.targetTransform = modelBase;
            direction.turnSpeed = 720f;
            GameObject model = CreateModel(modelBase, characterBody, health);
            ModelLocator locator = body.AddComponent<ModelLocator>();
            locator.modelTransform = model.transform;
            locator.modelBaseTransform = modelBase;

            // -- state machines --
            EntityStateMachine bodyMachine = body.AddComponent<EntityStateMachine>();
            bodyMachine.customName = "Body";
            // No initial state: the machine starts in its main state, whatever that is by then.
            bodyMachine.mainStateType = new SerializableEntityStateType(typeof(GenericCharacterMain));
            EntityStateMachine weaponMachine = body.AddComponent<EntityStateMachine>();
            weaponMachine.customName = "Weapon";
            weaponMachine.initialStateType = new SerializableEntityStateType(typeof(Idle));
            weaponMachine.mainStateType = new SerializableEntityStateType(typeof(Idle));
            body.AddComponent<NetworkStateMachine>().stateMachines = new[] { bodyMachine, weaponMachine };
            CharacterDeathBehavior death = body.AddComponent<CharacterDeathBehavior>();
            death.deathStateMachine = bodyMachine;
            death.deathState = new SerializableEntityStateType(typeof(GenericCharacterDeath));
            death.idleStateMachine = new[] { weaponMachine };
            SetStateOnHurt hurt = body.AddComponent<SetStateOnHurt>();
            hurt.targetStateMachine = bodyMachine;
            hurt.idleStateMachine = new[] { weaponMachine };
            hurt.canBeHitStunned = false;

            // -- skills --
            SkillLocator skills = body.AddComponent<SkillLocator>();
            skills.passiveSkill = new SkillLocator.PassiveSkill
            {
                enabled = true,
                skillNameToken = Prefix + "PASSIVE_NAME",
                skillDescriptionToken = Prefix + "PASSIVE_DESCRIPTION",
                icon = Asset.mainAssetBundle.LoadAsset<Sprite>("texArbiterPassiveIcon")
            };
            FairyCombo = Skills.CreateSkillDef(Prefix + "PRIMARY_FAIRY", "texArbiterPrimaryIcon", typeof(SkillStates.FairyCombo),
                "Weapon", 1, 0f, InterruptPriority.Any, false, "KEYWORD_FAIRY");
            FairyCombo.cancelSprintingOnActivation = false;
            Lock = Skills.CreateSkillDef(Prefix + "SECONDARY_LOCK", "texArbiterSecondaryIcon", typeof(SkillStates.Lock),
                "Weapon", 1, 10f, InterruptPriority.Skill, false, "KEYWORD_LOCK");
            Pillar = Skills.CreateSkillDef(Prefix + "UTILITY_PILLARS", "texArbiterUtilityIcon", typeof(SkillStates.Pillar),
                "Weapon", 1, 12f, InterruptPriority.Skill, false);
            Shockwave = Skills.CreateSkillDef(Prefix + "SPECIAL_SHOCKWAVE", "texArbiterSpecialIcon", typeof(ShockwaveState),
                "Weapon", 1, 30f, InterruptPriority.Skill, true, "KEYWORD_FEEBLE");
            skills.primary = Skills.AddSlot(body, "Primary", FairyCombo);
            skills.secondary = Skills.AddSlot(body, "Secondary", Lock);
            skills.utility = Skills.AddSlot(body, "Utility", Pillar);
            skills.special = Skills.AddSlot(body, "Special", Shockwave);
            return body;
        }

        private static GameObject CreateModel(Transform modelBase, CharacterBody characterBody, HealthComponent health)
        {
            GameObject model = Prefabs.Child(modelBase, "mdlArbiter", Vector3.zero);

            // -- skeleton --
            Transform armature = Prefabs.Child(model.transform, "ArbiterArmature", Vector3.zero).transform;
            var bones = new Transform[ArbiterMesh.boneNames.Length];
            var bindposes = new Matrix4x4[bones.Length];
            for (int i = 0; i < bones.Length; i++)
            {
                int parent = ArbiterMesh.boneParents[i];
                Vector3 local = ArbiterMesh.bonePositions[i] - (parent < 0 ? Vector3.zero : ArbiterMesh.bonePositions[parent]);
                bones[i] = Prefabs.Child(parent < 0 ? armature : bones[parent], ArbiterMesh.boneNames[i], local).transform;
                bindposes[i] = Matrix4x4.TRS(-ArbiterMesh.bonePositions[i], Quaternion.identity, Vector3.one);
            }
            Transform swingRight = Prefabs.Child(bones[14], "SwingRight", new Vector3(0f, -0.1f, 0.1f)).transform;
            Transform swingLeft = Prefabs.Child(bones[10], "SwingLeft", new Vector3(0f, -0.1f, 0.1f)).transform;

            // -- mesh and material --
            Mesh mesh = Asset.mainAssetBundle.LoadAsset<Mesh>("meshArbiter");
            mesh.bindposes = bindposes;
            Material material = Asset.mainAssetBundle.LoadAsset<Material>("matArbiter");
            SkinnedMeshRenderer renderer = Prefabs.Child(model.transform, "meshArbiter", Vector3.zero).AddComponent<SkinnedMeshRenderer>();
            renderer.sharedMesh = mesh;
            renderer.bones = bones;
            renderer.rootBone = bones[0];
            renderer.sharedMaterial = material;

            CharacterModel characterModel = model.AddComponent<CharacterModel>();
            characterModel.body = characterBody;
            characterModel.baseRendererInfos = new[]
            {
                new CharacterModel.RendererInfo
                {
                    renderer = renderer,
                    defaultMaterial = material,
                    defaultShadowCastingMode = ShadowCastingMode.On,
                    ignoreOverlays = false
                }
            };
            characterModel.mainSkinnedMeshRenderer = renderer;

            ChildLocator childLocator = model.AddComponent<ChildLocator>();
            childLocator.transformPairs = new[]
            {
                Pair("Base", bones[0]), Pair("Pelvis", bones[1]), Pair("Chest", bones[4]), Pair("Head", bones[6]),
                Pair("HandL", bones[10]), Pair("HandR", bones[14]), Pair("SwingLeft", swingLeft), Pair("SwingRight", swingRight),
                Pair("Cape", bones[21]), Pair("FootL", bones[17]), Pair("FootR", bones[20])
            };

            Animator animator = model.AddComponent<Animator>();
            animator.layerNames = new[] { "Base Layer", "Gesture, Override" };

            // -- hurt box --
            GameObject hurtBoxObject = Prefabs.Child(model.transform, "HurtBox", new Vector3(0f, 0.91f, 0f));
            hurtBoxObject.layer = LayerIndex.entityPrecise.intVal;
            CapsuleCollider hurtCollider = hurtBoxObject.AddComponent<CapsuleCollider>();
            hurtCollider.radius = 0.5f;
            hurtCollider.height = 1.82f;
            HurtBox hurtBox = hurtBoxObject.AddComponent<HurtBox>();
            HurtBoxGroup hurtBoxGroup = model.AddComponent<HurtBoxGroup>();
            hurtBox.healthComponent = health;
            hurtBox.hurtBoxGroup = hurtBoxGroup;
            hurtBox.isBullseye = true;
            hurtBox.indexInGroup = 0;
            hurtBoxGroup.hurtBoxes = new[] { hurtBox };
            hurtBoxGroup.mainHurtBox = hurtBox;
            hurtBoxGroup.bullseyeCount = 1;

            // -- default skin --
            SkinDef skin = Skins.CreateSkinDef(Prefix + "DEFAULT_SKIN_NAME", Asset.mainAssetBundle.LoadAsset<Sprite>("texArbiterSkinIcon"),
                characterModel.baseRendererInfos, renderer, model);
            skin.meshReplacements = new[] { new SkinDef.MeshReplacement { renderer = renderer, mesh = mesh } };
            ModelSkinController skinController = model.AddComponent<ModelSkinController>();
            skinController.characterModel = characterModel;
            skinController.skins = new[] { skin };
            return model;
        }

        // Her model as its own prefab, seated at a tea table with a plate, wearing the same skins.
        private static GameObject CreateDisplay(GameObject model)
        {
            GameObject display = Object.Instantiate(model, Prefabs.Holder);
            display.name = "ArbiterDisplay";
            display.transform.localPosition = Vector3.zero;
            display.transform.localRotation = Quaternion.identity;
            display.GetComponent<CharacterModel>().body = null;
            Object.DestroyImmediate(display.GetComponent<HurtBoxGroup>());
            Object.DestroyImmediate(display.transform.Find("HurtBox").gameObject);

            Material wood = new Material(Shader.Find("Hopoo Games/Deferred/Standard")) { name = "matTeaSet" };
            wood.SetColor("_Color", new Color(0.35f, 0.22f, 0.12f));
            Mesh box = BoxMesh();
            GameObject table = Prop(display.transform, "Table", new Vector3(0f, 0f, 0.8f), new Vector3(0.9f, 0.75f, 0.7f), box, wood);
            Prop(display.transform, "Chair", new Vector3(0f, 0f, -0.35f), new Vector3(0.5f, 0.5f, 0.5f), box, wood);
            // The plate sits on the table top; the table is 0.75 tall, so undo its scale.
            Prop(table.transform, "Plate", new Vector3(0f, 1f, 0f), new Vector3(0.3f / 0.9f, 0.02f / 0.75f, 0.3f / 0.7f), box, wood);
            return display;
        }

        private static GameObject Prop(Transform parent, string propName, Vector3 position, Vector3 scale, Mesh mesh, Material material)
        {
            GameObject prop = Prefabs.Child(parent, propName, position);
            prop.transform.localScale = scale;
            prop.AddComponent<MeshFilter>().sharedMesh = mesh;
            prop.AddComponent<MeshRenderer>().sharedMaterial = material;
            return prop;
        }

        // A unit box standing on its base.
        private static Mesh BoxMesh()
        {
            var vertices = new Vector3[8];
            for (int i = 0; i < 8; i++)
            {
                vertices[i] = new Vector3((i & 1) != 0 ? 0.5f : -0.5f, (i & 2) != 0 ? 1f : 0f, (i & 4) != 0 ? 0.5f : -0.5f);
            }
            Mesh mesh = new Mesh { name = "meshTeaProp" };
            mesh.vertices = vertices;
            mesh.triangles = new[]
            {
                1, 5, 7, 1, 7, 3, 0, 2, 6, 0, 6, 4, 2, 3, 7, 2, 7, 6,
                0, 4, 5, 0, 5, 1, 4, 6, 7, 4, 7, 5, 0, 1, 3, 0, 3, 2
            };
            mesh.RecalculateBounds();
            return mesh;
        }

        private static ChildLocator.NameTransformPair Pair(string childName, Transform transform) =>
            new ChildLocator.NameTransformPair { name = childName, transform = transform };
    }
}
