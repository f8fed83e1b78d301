namespace RalsaFen.Entities
{
    /// <summary>
    /// Named pool sizes for [PooledEntityType], for entities many things spawn.
    /// </summary>
    internal static class PooledEntityType
    {
        public static class Instances
        {
            /// <summary>
            /// Fireballs come from the player and from several enemies at once.
            /// </summary>
            public const int CommonFireball = 32;
        }
    }
}
