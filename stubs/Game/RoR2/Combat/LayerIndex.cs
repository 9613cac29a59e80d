// Stand-in for the game's physics layer table: named layers with their index and mask.
using UnityEngine;

namespace RoR2
{
    public struct LayerIndex
    {
        public int intVal;

        private LayerIndex(int value) { intVal = value; }

        public LayerMask mask => (LayerMask)(1 << intVal);

        public static readonly LayerIndex defaultLayer = new LayerIndex(0);
        public static readonly LayerIndex playerBody = new LayerIndex(8);
        public static readonly LayerIndex enemyBody = new LayerIndex(9);
        public static readonly LayerIndex world = new LayerIndex(11);
        public static readonly LayerIndex entityPrecise = new LayerIndex(12);
        public static readonly LayerIndex projectile = new LayerIndex(14);
        public static readonly LayerIndex fakeActor = new LayerIndex(22);
        public static readonly LayerIndex playerFakeActor = new LayerIndex(23);

        // The player team's bodies use playerFakeActor during dashes, every other team fakeActor.
        public static LayerIndex GetAppropriateFakeLayerForTeam(TeamIndex teamIndex) =>
            teamIndex == TeamIndex.Player ? playerFakeActor : fakeActor;

        public static LayerIndex GetAppropriateLayerForTeam(TeamIndex teamIndex) =>
            teamIndex == TeamIndex.Player ? playerBody : enemyBody;
    }
}
