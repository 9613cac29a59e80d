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
        Lunar,
        Void,
        Count
    }

    public class TeamComponent : MonoBehaviour
    {
        private static readonly List<TeamComponent>[] members = CreateLists();
        private static readonly ReadOnlyCollection<TeamComponent>[] readOnlyMembers = CreateReadOnly();
        private static readonly ReadOnlyCollection<TeamComponent> empty = new ReadOnlyCollection<TeamComponent>(new List<TeamComponent>());

        [SerializeField]
        private TeamIndex _teamIndex = TeamIndex.None;
        [System.NonSerialized]
        private bool registered;
        [System.NonSerialized]
        private CharacterBody cachedBody;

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

        public CharacterBody body => cachedBody ? cachedBody : (cachedBody = GetComponent<CharacterBody>());

        private static List<TeamComponent>[] CreateLists()
        {
            var lists = new List<TeamComponent>[(int)TeamIndex.Count];
            for (int i = 0; i < lists.Length; i++) lists[i] = new List<TeamComponent>();
            return lists;
        }

        private static ReadOnlyCollection<TeamComponent>[] CreateReadOnly()
        {
            var lists = new ReadOnlyCollection<TeamComponent>[(int)TeamIndex.Count];
            for (int i = 0; i < lists.Length; i++) lists[i] = new ReadOnlyCollection<TeamComponent>(members[i]);
            return lists;
        }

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
            teamIndex >= 0 && teamIndex < TeamIndex.Count ? readOnlyMembers[(int)teamIndex] : empty;

        /// <summary>The object's TeamComponent team, else its TeamFilter team, else None.</summary>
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

        public static readonly TeamMask none = default;
        public static readonly TeamMask all = new TeamMask { a = (byte)((1 << (int)TeamIndex.Count) - 1) };

        public bool HasTeam(TeamIndex teamIndex) => teamIndex >= 0 && teamIndex < TeamIndex.Count && (a & (1 << (int)teamIndex)) != 0;

        public void AddTeam(TeamIndex teamIndex)
        {
            if (teamIndex >= 0 && teamIndex < TeamIndex.Count) a |= (byte)(1 << (int)teamIndex);
        }

        public void RemoveTeam(TeamIndex teamIndex)
        {
            if (teamIndex >= 0 && teamIndex < TeamIndex.Count) a &= (byte)~(1 << (int)teamIndex);
        }

        public static TeamMask AllExcept(TeamIndex teamIndex)
        {
            TeamMask mask = all;
            mask.RemoveTeam(teamIndex);
            return mask;
        }

        public static TeamMask GetEnemyTeams(TeamIndex teamIndex)
        {
            TeamMask mask = none;
            for (TeamIndex t = TeamIndex.Neutral; t < TeamIndex.Count; t++)
                if (TeamManager.IsTeamEnemy(teamIndex, t)) mask.AddTeam(t);
            return mask;
        }
    }

    public class TeamFilter : MonoBehaviour
    {
        /// <summary>Taken in Awake when no team has been set.</summary>
        public TeamIndex defaultTeam = TeamIndex.None;
        [SerializeField]
        private TeamIndex _teamIndex = TeamIndex.None;

        public TeamIndex teamIndex
        {
            get => _teamIndex;
            set => _teamIndex = value;
        }

        private void Awake()
        {
            if (_teamIndex == TeamIndex.None) _teamIndex = defaultTeam;
        }
    }
}
