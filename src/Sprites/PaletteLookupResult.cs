/*
 * Outcomes of a palette lookup: Success, NotFound or InvalidKey, with Success as zero.
 */
namespace RalsaFen.Sprites
{

    public enum PaletteLookupResult
    {
        Success,
        NotFound,
        InvalidKey
    }
}
