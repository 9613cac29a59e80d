// Stand-in for the game's navigation namespace (imported by src, nothing used): the node graph type.
using UnityEngine;

namespace RoR2.Navigation
{
    public class NodeGraph : ScriptableObject
    {
    }
}
