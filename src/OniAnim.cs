namespace RalsaFen
{
    /// <summary>
    /// The Oni's emote slots, as its fights play them by number: Ground 5 (the swing that lands on
    /// the ground), MinionMontage 7 (calling the soldiers) and WindingUpRoar 10.
    /// </summary>
    public enum OniAnim
    {
        Ground = 5,
        MinionMontage = 7,
        WindingUpRoar = 10,
    }
}
