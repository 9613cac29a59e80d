/*
 * Swaps a character for its survivor display prefab during a tea-time scene and then dissolves
 * that prefab in mist. Show places the prefab at the model, facing the body's level forward, with
 * physics off and the body's skin applied. It hides the real body through one invisibilityCount
 * increment and stands the set on the floor, or on an energy platform when the footprint is not
 * fully grounded. BeginOutro, EvaporateTable and EvaporateCup run in that order and remove the
 * character mesh, then the props, then the whole set. RequestHide starts a short countdown to
 * Hide, which tears everything down at once, and a call to Show during that countdown cancels it.
 */
using System.Collections.Generic;
using RoR2;
using UnityEngine;

namespace ArbiterRework
{
    public class TeaTimeVisual : MonoBehaviour
    {
        /// <summary>
        /// Seconds between RequestHide and the teardown done by Hide.
        /// </summary>
        private const float HideGrace = 0.15f;
        private const float PlatformRadius = 1.4f;
        private const float PlatformForwardOffset = 0.35f;
        private const float GroundGap = 0.2f;
        /// <summary>
        /// Footprint offsets in the set's local space, scaled and rotated, and every one must hit
        /// world geometry for the set to count as grounded.
        /// </summary>
        private static readonly Vector3[] FootprintProbes =
        {
            new Vector3(0f, 0f, 0f),
            new Vector3(0f, 0f, -0.35f),
            new Vector3(0f, 0f, 0.8f),
            new Vector3(-0.45f, 0f, 0.35f),
            new Vector3(0.45f, 0f, 0.35f),
        };

        private GameObject teaSet;
        private EnergyPlatform platform;
        private CharacterModel bodyModel;
        /// <summary>
        /// Makes sure invisibilityCount is raised at most once and lowered only by the component
        /// that raised it.
        /// </summary>
        private bool bodyHidden;
        /// <summary>
        /// Negative means no hide is pending, and Update skips the countdown.
        /// </summary>
        private float hideTimer = -1f;
        /// <summary>
        /// Props already misted, which LateUpdate holds at zero scale until the set is destroyed.
        /// </summary>
        private readonly List<Transform> vanished = new List<Transform>();

        public void Show(CharacterBody body)
        {
            // Cleared before the early return, so calling Show during the hide grace keeps the
            // existing set alive.
            hideTimer = -1f;
            if (teaSet || !body) return;

            Transform model = body.modelLocator ? body.modelLocator.modelTransform : null;
            SurvivorDef def = SurvivorCatalog.GetSurvivorDef(SurvivorCatalog.GetSurvivorIndexFromBodyIndex(body.bodyIndex));
            GameObject tea = def ? def.displayPrefab : null;
            if (!model || !tea) return;

            Vector3 facing = body.characterDirection ? body.characterDirection.forward : body.transform.forward;
            facing.y = 0f;
            // A nearly vertical or zero facing cannot feed LookRotation, so the model's own
            // rotation is used.
            Quaternion rotation = facing.sqrMagnitude > 0.001f ? Quaternion.LookRotation(facing) : model.rotation;
            teaSet = Instantiate(tea, model.position, rotation);
            teaSet.name = "ArbiterTeaTime";
            teaSet.transform.localScale = model.lossyScale;

            // The prop must not block movement or fall, and skinned meshes keep updating even when
            // Unity judges them off-screen.
            foreach (Collider c in teaSet.GetComponentsInChildren<Collider>(true)) c.enabled = false;
            foreach (Rigidbody rb in teaSet.GetComponentsInChildren<Rigidbody>(true)) rb.isKinematic = true;
            foreach (SkinnedMeshRenderer r in teaSet.GetComponentsInChildren<SkinnedMeshRenderer>(true))
                r.updateWhenOffscreen = true;
            ModelSkinController skinController = teaSet.GetComponent<ModelSkinController>();
            // The skin index is bounds-checked against the prefab's own skin list before it is
            // applied.
            if (skinController && skinController.skins != null && body.skinIndex < skinController.skins.Length)
                skinController.ApplySkin((int)body.skinIndex);

            bodyModel = model.GetComponent<CharacterModel>();
            if (bodyModel && !bodyHidden)
            {
                bodyModel.invisibilityCount++;
                bodyHidden = true;
            }

            // On solid ground the set stands on the floor; otherwise it rests
            // on an energy platform.
            Vector3 baseWorld = model.position;
            // Floored at 0.5, so very small models still get a usable probe spread and platform.
            float scale = Mathf.Max(0.5f, model.lossyScale.x);
            // Bodies without a motor are treated as grounded, but every footprint probe must still
            // hit.
            if ((!body.characterMotor || body.characterMotor.isGrounded)
                && SetIsOnGround(baseWorld, rotation, scale))
                GroundShockwaveVisual.Spawn(baseWorld, 1.8f, 4, 1.4f);
            else
                platform = EnergyPlatform.Create(
                    baseWorld + rotation * new Vector3(0f, -0.02f, PlatformForwardOffset * scale),
                    PlatformRadius * scale, model.GetComponent<CharacterModel>());
        }

        private static bool SetIsOnGround(Vector3 feet, Quaternion rotation, float scale)
        {
            float gap = GroundGap * scale;
            foreach (Vector3 probe in FootprintProbes)
            {
                // Each ray starts half a scaled unit above its probe point and reaches GroundGap
                // below the feet. At scale 1 the ray is 0.7 long, so ground up to 0.2 below the
                // feet still counts.
                Vector3 origin = feet + rotation * (probe * scale) + Vector3.up * 0.5f * scale;
                if (!Physics.Raycast(origin, Vector3.down, 0.5f * scale + gap, LayerIndex.world.mask,
                    QueryTriggerInteraction.Ignore)) return false;
            }
            return true;
        }

        public Vector3 TableCenter
        {
            get
            {
                // With no set, this falls back to this object's position, and with no named props
                // it falls back to the set root.
                if (!teaSet) return transform.position;
                Vector3 sum = Vector3.zero;
                int count = 0;
                foreach (Transform t in FindProps()) { sum += t.position; count++; }
                return count > 0 ? sum / count : teaSet.transform.position;
            }
        }

        public Quaternion TableRotation => teaSet ? teaSet.transform.rotation : transform.rotation;

        public void BeginOutro()
        {
            if (!teaSet) return;
            Vector3 impact = teaSet.transform.position;
            // Any skinned renderer with more than 20 bones counts as the character mesh: its
            // bounds centre becomes the burst point and it is hidden, while the props stay.
            foreach (SkinnedMeshRenderer r in teaSet.GetComponentsInChildren<SkinnedMeshRenderer>(true))
                if (r.bones != null && r.bones.Length > 20) { impact = r.bounds.center; r.enabled = false; }
            MistBurst.Spawn(impact, 0.5f, 14, 6);
            ShowBody();
        }

        public void EvaporateTable()
        {
            if (!teaSet) return;
            Transform plate = null;
            // Keeps the last transform named "Plate", which is left standing while the other props
            // vanish.
            foreach (Transform t in FindProps()) if (t.name == "Plate") plate = t;
            bool any = false;
            foreach (Transform t in FindProps())
            {
                if (t == plate) continue;
                // A kept Plate under a vanishing prop is moved to the set root with its world pose
                // kept, so zeroing that prop's scale does not shrink it.
                if (plate && plate.IsChildOf(t)) plate.SetParent(teaSet.transform, true);
                MistBurst.Spawn(t.position, 0.45f, 12, 5);
                vanished.Add(t);
                any = true;
            }
            // The sound plays only if at least one prop vanished and the soundbank is loaded.
            if (any && ReworkSounds.bankLoaded) Util.PlaySound(ReworkSounds.TeaTableVanish, gameObject);
        }

        public void EvaporateCup()
        {
            if (!teaSet) return;
            bool spawned = false;
            // Farewell mist, not a material fade.
            foreach (Transform t in FindProps())
            {
                // Props misted by EvaporateTable have already had their burst.
                if (vanished.Contains(t)) continue;
                MistBurst.Spawn(t.position, 0.35f, 9, 4);
                spawned = true;
            }
            // A set with no named props gets one larger burst above its origin instead of none.
            if (!spawned && vanished.Count == 0)
                MistBurst.Spawn(teaSet.transform.position + Vector3.up * 0.6f, 0.8f, 24, 8);
            if (ReworkSounds.bankLoaded) Util.PlaySound(ReworkSounds.TeaCupVanish, gameObject);
            vanished.Clear();
            // The platform fades out on its own, so only the reference is dropped here.
            if (platform)
            {
                platform.FadeOut();
                platform = null;
            }
            Destroy(teaSet);
            teaSet = null;
            hideTimer = -1f;
            ShowBody();
        }

        private List<Transform> FindProps()
        {
            List<Transform> props = new List<Transform>();
            if (!teaSet) return props;
            // Inactive children are included; props are matched by exact name only.
            foreach (Transform t in teaSet.GetComponentsInChildren<Transform>(true))
            {
                string name = t.name;
                if (name == "Table" || name == "Plate" || name == "Chair") props.Add(t);
            }
            return props;
        }

        private void ShowBody()
        {
            // Lowers the count only if this component raised it and the model still exists.
            if (bodyHidden && bodyModel) bodyModel.invisibilityCount--;
            bodyHidden = false;
        }

        public void RequestHide()
        {
            // An already running countdown is not restarted by repeated requests.
            if (teaSet && hideTimer < 0f) hideTimer = HideGrace;
        }

        private void LateUpdate()
        {
            // Keep the vanished props at zero scale.
            foreach (Transform t in vanished)
                if (t) t.localScale = Vector3.zero;
        }

        private void Update()
        {
            if (hideTimer < 0f) return;
            hideTimer -= Time.deltaTime;
            if (hideTimer < 0f) Hide();
        }

        private void Hide()
        {
            hideTimer = -1f;
            if (teaSet)
            {
                // A platform fades away, while a grounded set gets the same shockwave it appeared
                // with.
                if (platform) platform.FadeOut();
                else GroundShockwaveVisual.Spawn(teaSet.transform.position, 1.8f, 4, 1.4f);
                Destroy(teaSet);
            }
            platform = null;
            teaSet = null;
            vanished.Clear();
            if (bodyHidden && bodyModel) bodyModel.invisibilityCount--;
            bodyHidden = false;
        }

        /// <summary>
        /// Disabling the component tears the set down, so the body is not left invisible.
        /// </summary>
        private void OnDisable() => Hide();
    }
}
