// Stand-in for the game's teams: team indices, per-team member lists, enemy rules, team masks and the
// TeamFilter that projectiles and zones carry.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

namespace RoR2
{
    public enum TeamIndex : sbyte
    {
        None = -1,
        Neutral = 0,
        Player,
        Monster,
        /// <summary>
        /// Count is 3 here because this stub has only the Neutral, Player and Monster teams; the
        /// game also has Lunar and Void teams, so its Count is higher and arrays sized by it are
        /// longer.
        /// </summary>
        Count
    }

    public class TeamComponent : MonoBehaviour
    {
        private static readonly List<TeamComponent>[] members = { new List<TeamComponent>(), new List<TeamComponent>(), new List<TeamComponent>() };

        [SerializeField]
        private TeamIndex _teamIndex = TeamIndex.None;
        [System.NonSerialized]
        private bool registered;

        public TeamIndex teamIndex
        {
            get => _teamIndex;
            set
            {
                if (_teamIndex == value) return;
                Unregister();
                _teamIndex = value;
                if (isActiveAndEnabled) Register();
            }
        }

        public CharacterBody body => GetComponent<CharacterBody>();

        private void OnEnable() => Register();
        private void OnDisable() => Unregister();

        private void Register()
        {
            if (registered || _teamIndex < 0 || _teamIndex >= TeamIndex.Count) return;
            members[(int)_teamIndex].Add(this);
            registered = true;
        }

        private void Unregister()
        {
            if (!registered) return;
            members[(int)_teamIndex].Remove(this);
            registered = false;
        }

        public static ReadOnlyCollection<TeamComponent> GetTeamMembers(TeamIndex teamIndex) =>
            new ReadOnlyCollection<TeamComponent>(teamIndex >= 0 && teamIndex < TeamIndex.Count ? members[(int)teamIndex] : new List<TeamComponent>());

        // The object's TeamComponent team, else its TeamFilter team, else None.
        public static TeamIndex GetObjectTeam(GameObject gameObject)
        {
            if (!gameObject) return TeamIndex.None;
            TeamComponent team = gameObject.GetComponent<TeamComponent>();
            if (team) return team.teamIndex;
            TeamFilter filter = gameObject.GetComponent<TeamFilter>();
            return filter ? filter.teamIndex : TeamIndex.None;
        }
    }

    public static class TeamManager
    {
        // Plain rule: any two different teams are enemies, except that None is nobody's enemy.
        public static bool IsTeamEnemy(TeamIndex teamA, TeamIndex teamB) =>
            teamA != teamB && teamA != TeamIndex.None && teamB != TeamIndex.None;
    }

    public struct TeamMask
    {
        public byte a;

        public bool HasTeam(TeamIndex teamIndex) => teamIndex >= 0 && (a & (1 << (int)teamIndex)) != 0;

        public static TeamMask GetEnemyTeams(TeamIndex teamIndex)
        {
            TeamMask mask = default;
            for (TeamIndex t = TeamIndex.Neutral; t < TeamIndex.Count; t++)
                if (TeamManager.IsTeamEnemy(teamIndex, t)) mask.a |= (byte)(1 << (int)t);
            return mask;
        }
    }

    public class TeamFilter : MonoBehaviour
    {
        public TeamIndex teamIndex = TeamIndex.None;
    }
}
