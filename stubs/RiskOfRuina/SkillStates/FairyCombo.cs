// Stand-in for the Risk of Ruina mod's Fairy combo: three swings in turn, each hitting for 75% and adding a
// Fairy stack to every enemy it hits; pressing again (or holding) chains the next swing.
using RiskOfRuinaMod.Modules;
using RiskOfRuinaMod.SkillStates.BaseStates;
using RoR2;

namespace RiskOfRuinaMod.SkillStates
{
    public class FairyCombo : BaseMeleeAttack
    {
        public int swingIndex;

        public override void OnEnter()
        {
            baseDuration = 0.5f;
            attackStartFraction = 0.4f;
            damageCoefficient = 0.75f;
            hitRadius = 2.5f;
            hitReach = 1.5f;
            swingMuzzle = swingIndex % 2 == 0 ? "SwingRight" : "SwingLeft";
            animationName = "Swipe" + (swingIndex + 1);
            swingSound = "Play_Arbiter_Swing";
            base.OnEnter();
        }

        protected override void OnHitEnemy(HealthComponent victim)
        {
            if (DoTCore.FairyIndex == DotController.DotIndex.None)
            {
                return;
            }
            InflictDotInfo info = new InflictDotInfo
            {
                victimObject = victim.gameObject,
                attackerObject = gameObject,
                dotIndex = DoTCore.FairyIndex,
                duration = DoTCore.FairyDuration,
                damageMultiplier = 1f
            };
            DotController.InflictDot(ref info);
        }

        public override void SetNextState()
        {
            if (inputAgain)
            {
                outer.SetNextState(new FairyCombo { swingIndex = (swingIndex + 1) % 3 });
            }
            else
            {
                outer.SetNextStateToMain();
            }
        }
    }
}
