/*
 * Steam inventory requests; every call returns an InventoryResult.
 */
namespace RalsaFen.Steam {

    public interface ISteamInventory {

        InventoryResult TriggerItemDrop(int id);

        InventoryResult GetAllItems();

        InventoryResult AddPromoItem(int id);
    }
}
