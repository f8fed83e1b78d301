/*
 * Immutable data for one stomp: who stomped, how they jumped, what they rode, and whether it was a
 * Bootie slam.
 */
namespace RalsaFen.Entities;

public readonly struct StompEventInfo
{
    public readonly Entity Stomper;
    public readonly JumpStyle JumpStyle;
    public readonly VehicleType Vehicle;
    public readonly bool IsBootieSlam;

    public StompEventInfo(Entity stomper, JumpStyle jumpStyle, VehicleType vehicle, bool isBootieSlam)
    {
        Stomper = stomper;
        JumpStyle = jumpStyle;
        Vehicle = vehicle;
        IsBootieSlam = isBootieSlam;
    }

    public StompResult DefaultEnemyStompResult()
    {
        // Bootie slams and spin jumps explode the enemy; every other stomp bounces.
        if (Vehicle == VehicleType.Bootie)
            return IsBootieSlam ? StompResult.Exploded : StompResult.Bounce;

        return JumpStyle == JumpStyle.Spin ? StompResult.Exploded : StompResult.Bounce;
    }
}
