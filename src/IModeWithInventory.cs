/*
 * Lets a mode try to use an inventory item, given that item's properties.
 */
namespace RalsaFen;

public interface IModeWithInventory
{
    bool TryUse(InventoryItems type, InventoryItemProps props);
}
