/*
 * Marks a special animation phase: none, before (Pre) or after (Post).
 */
namespace RalsaFen;

public enum SpecialAnim
{
    None,
    Pre,
    Post
}
