namespace RalsaFen.Steam
{
    // just a parent type for more specific events
    public class SteamEvent
    {
    }
}
