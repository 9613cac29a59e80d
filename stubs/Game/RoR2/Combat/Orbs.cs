// Stand-in for the game's orbs: an Orb travels from origin to a target hurt box and arrives after its
// duration; OrbManager (a hidden object that survives scene resets) begins them and calls OnArrival.
using System.Collections.Generic;
using UnityEngine;

namespace RoR2.Orbs
{
    public abstract class Orb
    {
        public Vector3 origin;
        public HurtBox target;
        public float duration;
        internal float timeUntilArrival;

        public virtual void Begin()
        {
        }

        public virtual void OnArrival()
        {
        }
    }

    public class OrbManager : MonoBehaviour
    {
        private static OrbManager _instance;

        [System.NonSerialized]
        private readonly List<Orb> travellingOrbs = new List<Orb>();

        public static OrbManager instance
        {
            get
            {
                if (!_instance)
                {
                    GameObject holder = new GameObject("OrbManager");
                    holder.hideFlags = HideFlags.HideAndDontSave;
                    _instance = holder.AddComponent<OrbManager>();
                }
                return _instance;
            }
        }

        public void AddOrb(Orb orb)
        {
            orb.Begin();
            orb.timeUntilArrival = orb.duration;
            travellingOrbs.Add(orb);
            EngineLoop.Report("orb", orb.GetType().Name + " to " + TargetName(orb) + ", arriving in " + orb.duration.ToString("F1") + " s");
        }

        private static string TargetName(Orb orb)
        {
            if (!orb.target) return "nothing";
            HealthComponent health = orb.target.healthComponent;
            return health ? health.name : orb.target.name;
        }

        private void FixedUpdate()
        {
            foreach (Orb orb in travellingOrbs.ToArray())
            {
                orb.timeUntilArrival -= Time.fixedDeltaTime;
                if (orb.timeUntilArrival > 0f) continue;
                travellingOrbs.Remove(orb);
                EngineLoop.Report("orb", orb.GetType().Name + " arrived at " + TargetName(orb));
                try
                {
                    orb.OnArrival();
                }
                catch (System.Exception e)
                {
                    EngineLoop.Report("error", orb.GetType().Name + ".OnArrival: " + e);
                }
            }
        }
    }
}
