/*
 * Exposes a Steam inventory item's definition ID, flags and quantity as ints; the unsigned Steam
 * fields are cast, so values above int.MaxValue come out negative.
 */
using System;
using Steamworks;

namespace RalsaFen.Steam
{
    public class ItemDetails
    {
        private SteamItemDetails_t details;

        public ItemDetails(SteamItemDetails_t details)
        {
            this.details = details;
        }

        public int ID => details.m_iDefinition.m_SteamItemDef;
        public int Flags => (int)details.m_unFlags;
        public int Quantity => (int)details.m_unQuantity;
    }
}
