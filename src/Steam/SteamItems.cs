namespace RalsaFen.Steam {
    /// <summary>
    /// Item definition numbers, spaced 100 apart.
    /// </summary>
    public enum SteamItems
    {
        //Steam item definition numbers
        PlatinumCardBorder = 100,
        PrideCardBorder = 200,
        /// <summary>
        /// A new item needs its own unused definition number.
        /// </summary>
        StPatrickCardBorder = 300,
    }

}
