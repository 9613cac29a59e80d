/*
 * Recolours the hover and walk particles to match the character's current trim colour. Start looks
 * up the three emitters by child path on the body's model. Update reads TrimColor.Of each frame
 * and rewrites the start colours only when the value changes.
 */
using RoR2;
using UnityEngine;

namespace ArbiterRework
{
    // Keeps the jetpack and walk energy in the Arbiter's trim color: the particles' start colors
    // are re-tinted whenever the trim color changes, so the glow matches the suit instead of
    // staying the stock gold.
    public class TrimColoredEffects : MonoBehaviour
    {
        private CharacterModel model;
        private ParticleSystem motes;
        private ParticleSystem glow;
        private ParticleSystem walk;

        private void Start()
        {
            CharacterBody body = GetComponent<CharacterBody>();
            Transform modelTransform = body && body.modelLocator ? body.modelLocator.modelTransform : null;
            // The field holds the model's CharacterModel. If the model has no CharacterModel, the
            // emitters are still found, but Update exits early.
            model = modelTransform ? modelTransform.GetComponent<CharacterModel>() : null;
            if (!modelTransform)
            {
                return;
            }

            motes = Find(modelTransform, "JetOn/EnergyMotes");
            glow = Find(modelTransform, "JetOn/EnergyGlow");
            walk = Find(modelTransform, "WalkEnergy");
        }

        private static ParticleSystem Find(Transform root, string path)
        {
            Transform child = root.Find(path);
            return child ? child.GetComponent<ParticleSystem>() : null;
        }

        /// <summary>
        /// A red value of -1 never equals a real trim colour, so the first Update always applies
        /// the tint.
        /// </summary>
        private Color applied = new Color(-1f, 0f, 0f);

        private void Update()
        {
            if (!model)
            {
                return;
            }

            Color trim = TrimColor.Of(model);
            // Unity compares Colors approximately. When the trim is unchanged, the start colours
            // are left alone, which avoids rewriting them every frame.
            if (trim == applied)
            {
                return;
            }
            applied = trim;

            // The core stays a touch lighter than the outer sparkle, as the defaults do.
            Color core = Color.Lerp(trim, Color.white, 0.55f);
            if (motes)
            {
                ParticleSystem.MainModule main = motes.main;
                main.startColor = new ParticleSystem.MinMaxGradient(trim, core);
            }
            if (walk)
            {
                ParticleSystem.MainModule main = walk.main;
                main.startColor = new ParticleSystem.MinMaxGradient(trim, core);
            }
            if (glow)
            {
                ParticleSystem.MainModule main = glow.main;
                main.startColor = new Color(trim.r, trim.g, trim.b, 0.35f);
            }
        }
    }
}
