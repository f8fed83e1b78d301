namespace RalsaFen;

/// <summary>
/// Outcome of trying to enter a level: success, invalid level, or wrong character.
/// </summary>
public enum TryEnterResult
{
    Success,
    FailedInvalidLevel,
    FailedWrongCharacter,
}
