// Stand-in for Unity's Addressables (loads served from the game's vanilla asset registry, completed at once)
// and for RoR2BepInExPack's table of the game's addressable asset paths.
using RoR2;

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public enum AsyncOperationStatus
    {
        None,
        Succeeded,
        Failed
    }

    public struct AsyncOperationHandle<TObject>
    {
        private readonly TObject result;
        private readonly bool valid;

        internal AsyncOperationHandle(TObject result, bool found)
        {
            this.result = result;
            valid = true;
            Status = found ? AsyncOperationStatus.Succeeded : AsyncOperationStatus.Failed;
        }

        public AsyncOperationStatus Status { get; }
        public bool IsDone => valid;
        public TObject Result => result;

        public TObject WaitForCompletion() => result;
    }
}

namespace UnityEngine.AddressableAssets
{
    using UnityEngine.ResourceManagement.AsyncOperations;

    public static class Addressables
    {
        public static AsyncOperationHandle<TObject> LoadAssetAsync<TObject>(object key)
        {
            object asset = VanillaAssets.Find(key as string);
            bool found = asset is TObject;
            return new AsyncOperationHandle<TObject>(found ? (TObject)asset : default, found);
        }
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
