// Stand-in for Steamworks.NET's SteamInventory: every request succeeds and grants no items (written from its callers).
namespace Steamworks
{
    public static class SteamInventory
    {
        private static int lastResult;

        public static bool AddPromoItem(out SteamInventoryResult_t result, SteamItemDef_t itemDef)
        {
            result = NewResult();
            return true;
        }

        public static bool TriggerItemDrop(out SteamInventoryResult_t result, SteamItemDef_t dropListDefinition)
        {
            result = NewResult();
            return true;
        }

        public static bool GetAllItems(out SteamInventoryResult_t result)
        {
            result = NewResult();
            return true;
        }

        /// <summary>
        /// Any result but Invalid reads OK at once; in Steam a new result reads k_EResultPending
        /// until its ready callback.
        /// </summary>
        public static EResult GetResultStatus(SteamInventoryResult_t result)
        {
            return result == SteamInventoryResult_t.Invalid ? EResult.k_EResultInvalidParam : EResult.k_EResultOK;
        }

        /// <summary>
        /// Every result holds no items.
        /// </summary>
        public static bool GetResultItems(SteamInventoryResult_t result, SteamItemDetails_t[] items, ref uint count)
        {
            count = 0;
            return result != SteamInventoryResult_t.Invalid;
        }

        private static SteamInventoryResult_t NewResult()
        {
            lastResult++;
            return new SteamInventoryResult_t(lastResult);
        }
    }
}
