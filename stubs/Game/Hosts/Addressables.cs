// Stand-in for Unity's Addressables (loads served from the game's vanilla asset registry, completed at once)
// and for RoR2BepInExPack's table of the game's addressable asset paths.
using RoR2;

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public struct AsyncOperationHandle<TObject>
    {
        private readonly TObject result;

        internal AsyncOperationHandle(TObject result)
        {
            this.result = result;
        }

        public TObject WaitForCompletion() => result;
    }
}

namespace UnityEngine.AddressableAssets
{
    using UnityEngine.ResourceManagement.AsyncOperations;

    public static class Addressables
    {
        /// <summary>
        /// A key that is not a string, is not in the registry or holds another type gives a handle
        /// whose result is default (null for objects). This handle carries no failed status, unlike
        /// Unity's, which reports the failure.
        /// </summary>
        public static AsyncOperationHandle<TObject> LoadAssetAsync<TObject>(object key) =>
            new AsyncOperationHandle<TObject>(VanillaAssets.Find(key as string) is TObject asset ? asset : default);
    }
}

namespace RoR2BepInExPack
{
    public static class GameAssetPathsBetter
    {
        public static class RoR2_Base_Merc
        {
            public const string EntityStates_Merc_FocusedAssaultPrep_asset = "RoR2/Base/Merc/EntityStates.Merc.FocusedAssaultPrep.asset";
            public const string EntityStates_Merc_FocusedAssaultDash_asset = "RoR2/Base/Merc/EntityStates.Merc.FocusedAssaultDash.asset";
            public const string MercBodyFocusedAssault_asset = "RoR2/Base/Merc/MercBodyFocusedAssault.asset";
        }
    }
}
