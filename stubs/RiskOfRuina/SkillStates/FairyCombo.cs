// Stand-in for the Risk of Ruina mod's Fairy combo: three swings in turn, each hitting for 75% and adding an
// 8 s Fairy stack to every enemy it hits; pressing again (or holding) chains the next swing.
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
            damageCoefficient = 0.75f;
            swingMuzzle = swingIndex % 2 == 0 ? "SwingRight" : "SwingLeft";
            animationName = "Swipe" + (swingIndex + 1);
            swingSound = "Play_Arbiter_Swing";
            base.OnEnter();
        }

        protected override void OnHitEnemy(HealthComponent victim)
        {
            var info = new InflictDotInfo
            {
                victimObject = victim.gameObject,
                attackerObject = gameObject,
                dotIndex = DoTCore.FairyIndex,
                duration = 8f,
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
