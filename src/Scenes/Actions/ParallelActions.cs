/*
 * Runs a list of scene actions together, forwarding each lifecycle call to every child in list
 * order. The group stays active while any child not flagged NeverActive is active. Flagged
 * children still receive every call but cannot keep the group open, and an empty list is inactive
 * at once.
 */
using Franca;
using System.Collections.Generic;

namespace RalsaFen.Scenes.Actions
{
    public readonly struct ParallelActionInfo
    {
        public readonly ISceneAction Action;
        /// <summary>
        /// When true, the child is ignored by IsActive and still started, updated, rendered and
        /// ended.
        /// </summary>
        public readonly bool NeverActive;

        public ParallelActionInfo(ISceneAction action, bool neverActive = false)
        {
            Action = action;
            NeverActive = neverActive;
        }
    }

    public class ParallelActions : ISceneAction
    {
        public List<ParallelActionInfo> Actions { get; private set; }

        public ParallelActions(List<ParallelActionInfo> actions)
            => Actions = actions;

        public virtual void OnStart()
        {
            foreach (var action in Actions)
                action.Action.OnStart();
        }

        /// <summary>
        /// Every child is ended together here, including children whose own IsActive went false
        /// earlier.
        /// </summary>
        public virtual void OnEnd()
        {
            foreach (var action in Actions)
                action.Action.OnEnd();
        }

        public virtual void Render(SpriteBatch batch)
        {
            foreach (var action in Actions)
                action.Action.Render(batch);
        }

        public virtual void Update()
        {
            foreach (var action in Actions)
                action.Action.Update();
        }

        public virtual void UpdateCamera(GameRenderer renderer)
        {
            foreach (var action in Actions)
                action.Action.UpdateCamera(renderer);
        }

        public bool IsActive
        {
            get
            {
                foreach (var action in Actions)
                    if (!action.NeverActive && action.Action.IsActive)
                        return true;

                return false;
            }
        }
    }
}
