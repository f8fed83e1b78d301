/*
 * Holds two cutscene name and map pairs, one labelled pre and one labelled post; a default value
 * has all four fields null.
 */
namespace RalsaFen.Maps
{
    public readonly struct CutsceneInfo
    {
        public readonly string PreCutscene;
        public readonly Map PreCutsceneMap;
        public readonly string PostCutscene;
        public readonly Map PostCutsceneMap;

        public CutsceneInfo(string preCutscene, Map preCutsceneMap, string postCutscene, Map postCutsceneMap)
        {
            PreCutscene = preCutscene;
            PreCutsceneMap = preCutsceneMap;
            PostCutscene = postCutscene;
            PostCutsceneMap = postCutsceneMap;
        }

        /// <summary>
        /// True only when all four fields are null, so setting a name without its map, or the
        /// reverse, already makes the value non-empty.
        /// </summary>
        public bool IsEmpty => PreCutscene == null && PreCutsceneMap == null
            && PostCutscene == null && PostCutsceneMap == null;
    }
}
