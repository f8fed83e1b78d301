/*
 * Shows an emote on an entity for as long as the entity reports it is emoting, then stops the
 * emote in OnEnd.
 */
using RalsaFen.Entities;
using RalsaFen.Sprites;
using Franca;

namespace RalsaFen.Scenes.Actions
{
    public class EmoteAction : ISceneAction
    {
        Entity entity;
        EmoteAnim emote;

        public EmoteAction(Entity entity, EmoteAnim emote)
        {
            this.entity = entity;
            this.emote = emote;
        }

        public virtual void OnStart()
        {
            entity.Emote(emote);
        }

        public virtual void OnEnd()
        {
            entity.StopEmoting();
        }

        public void Render(SpriteBatch batch) { }

        public void Update() { }

        public void UpdateCamera(GameRenderer renderer) { }

        /// <summary>
        /// Activity comes from the entity's own emote state, so the action's length follows the
        /// emote animation.
        /// </summary>
        public bool IsActive => entity.IsEmoting;
    }
}
