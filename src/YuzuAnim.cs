namespace RalsaFen
{
    /// <summary>
    /// Yuzu's emote slots, as passed to EmoteAnim (1-based). Slots 3 and 4 (confused, startled)
    /// are played by number in the cave cutscene.
    /// </summary>
    public enum YuzuAnim
    {
        ThumbsUp = 2,
        Wave = 5,
        Offended = 6,
        AngryPose = 7,
        FlatOnBack = 9,
    }
}
