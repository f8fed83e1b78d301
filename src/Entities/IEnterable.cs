using System.Linq;

namespace RalsaFen.Entities
{
    /// <summary>
    /// An entity with which a player can interact.
    /// </summary>
    public interface IEnterable
    {
        /// <summary>
        /// Whether or not to hide (i.e. make invisible) the enter prompt if this entity is near the player.
        /// </summary>
        bool HideEnterPrompt { get; }
        /// <summary>
        /// Called to check if entering is possible.
        /// </summary>
        /// <param name="source">The entity attempting to enter.</param>
        /// <param name="input">Input from the player.</param>
        /// <param name="held">Whether or not the button was held.</param>
        /// <returns>Whether or not the entity was entered.</returns>
        bool TryEnter(Entity source, InputDirection input, bool held);
        /// <summary>
        /// Gets a custom prompt indicating what will happen when this entity is entered.
        /// </summary>
        /// <param name="source">The entity attempting to enter.</param>
        /// <returns>A custom prompt to display.</returns>
        string GetCustomEnterPrompt(Entity source);
        /// <summary>
        /// Gets the corresponding default prompt indicating what will happen when this entity is entered.
        /// </summary>
        /// <param name="source">The entity attempting to enter.</param>
        /// <returns>An enumerator for the default enter prompt.</returns>
        EnterPrompt GetEnterPrompt(Entity source);

        /// <summary>
        /// Called to enter this entity.
        /// </summary>
        /// <param name="source">The entity attempting to enter.</param>
        /// <returns>Whether or not the entity was entered.</returns>
        bool Enter(Entity source);

    }
}
