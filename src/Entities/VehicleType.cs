/*
 * Vehicle kinds returned by IVehicle.Type, with None as the zero value.
 */
namespace RalsaFen.Entities
{
    public enum VehicleType
    {
        None,
        Bootie,
        Cloud,
    }
}
