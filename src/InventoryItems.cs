/*
 * Kinds of inventory item, with None as 0. PowerUp.ItemType returns one, and its GetProps supplies
 * icon sprites.
 */
namespace RalsaFen;

public enum InventoryItems
{
    None = 0,

    AirPowerUp,
    ArmorPowerUp,
    EarthPowerUp,
    FirePowerUp,
    IcePowerUp,
    PeltenoPowerUp,
    SuperPowerUp,
    WaterPowerUp,

    BootPowerUp,
    CloudPowerUp,
    OnigiriPowerUp,

    StealthPowerUp,
    TaiyakiPowerUp,
    SnorkelPowerUp,
    ScarfPowerUp,
}
