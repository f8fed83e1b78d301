namespace RalsaFen.MiniGames
{
    /// <summary>
    /// Type of microgame.
    /// </summary>
    public enum MicrogameType
    {
        /// <summary>
        /// In standard RalsaFen, the memory game on a Snow Monkey.
        /// </summary>
        MemoryGame,
        /// <summary>
        /// In standard RalsaFen, the wheel game in gold chests.
        /// </summary>
        WheelOfFortune,
    }
}
