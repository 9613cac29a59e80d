// Stand-in for the game's physics layer table: named layers with their index and mask.
using UnityEngine;

namespace RoR2
{
    public struct LayerIndex
    {
        public int intVal;

        private LayerIndex(int value) { intVal = value; }

        public LayerMask mask => intVal >= 0 ? (LayerMask)(1 << intVal) : (LayerMask)0;

        public static readonly LayerIndex invalidLayer = new LayerIndex(-1);
        public static readonly LayerIndex defaultLayer = new LayerIndex(0);
        public static readonly LayerIndex transparentFX = new LayerIndex(1);
        public static readonly LayerIndex ignoreRaycast = new LayerIndex(2);
        public static readonly LayerIndex water = new LayerIndex(4);
        public static readonly LayerIndex ui = new LayerIndex(5);
        public static readonly LayerIndex playerBody = new LayerIndex(8);
        public static readonly LayerIndex enemyBody = new LayerIndex(9);
        public static readonly LayerIndex world = new LayerIndex(11);
        public static readonly LayerIndex entityPrecise = new LayerIndex(12);
        public static readonly LayerIndex debris = new LayerIndex(13);
        public static readonly LayerIndex projectile = new LayerIndex(14);
        public static readonly LayerIndex ragdoll = new LayerIndex(15);
        public static readonly LayerIndex noCollision = new LayerIndex(16);
        public static readonly LayerIndex pickups = new LayerIndex(17);
        public static readonly LayerIndex collideWithCharacterHullOnly = new LayerIndex(18);
        public static readonly LayerIndex noDraw = new LayerIndex(21);
        public static readonly LayerIndex fakeActor = new LayerIndex(22);
        public static readonly LayerIndex playerFakeActor = new LayerIndex(23);

        /// <summary>The player team's bodies use playerFakeActor during dashes, every other team fakeActor.</summary>
        public static LayerIndex GetAppropriateFakeLayerForTeam(TeamIndex teamIndex) =>
            teamIndex == TeamIndex.Player ? playerFakeActor : fakeActor;

        public static LayerIndex GetAppropriateLayerForTeam(TeamIndex teamIndex) =>
            teamIndex == TeamIndex.Player ? playerBody : enemyBody;
    }
}
