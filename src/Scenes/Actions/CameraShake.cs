/*
 * Shakes the current mode's camera: the shake starts in OnStart and stops in OnEnd, and the action
 * stays active until the camera's shake reports it has ended. An optional callback runs on each
 * Update. When the current mode is not a render provider or has no renderer, start and stop do
 * nothing and IsActive is false at once.
 */
using Franca;
using System;

namespace RalsaFen.Scenes.Actions
{
    /// <summary>
    /// Camera Shakes the main camera.
    /// </summary>
    public class CameraShake : ISceneAction
    {
        public TimeSpan Duration { get; private set; }
        public float Amount { get; private set; }
        public TimeSpan Frequency { get; private set; }

        private Action onTick;

        /// <summary>
        /// Resolved again on every access, so it follows whatever mode is current at that moment.
        /// </summary>
        private Camera camera => Core.CurrentMode is IRenderProvider scene && scene.Renderer != null
                                    ? scene.Renderer.Camera
                                    : null;

        public CameraShake(float amount, TimeSpan frequency, TimeSpan duration, Action onTick = null) : base()
        {
            Amount = amount;
            Frequency = frequency;
            Duration = duration;
            this.onTick = onTick;
        }

        public virtual void OnStart()
        {
            if (camera != null)
                camera.Shake.Start(Amount, Frequency, Duration);
        }

        public virtual void OnEnd()
        {
            if (camera != null)
                camera.Shake.Stop();
        }

        public virtual void Render(SpriteBatch batch) { }

        public virtual void Update()
        {
            if (onTick != null)
                onTick();
        }

        public virtual void UpdateCamera(GameRenderer renderer) { }

        /// <summary>
        /// Without a camera this returns false, so the action finishes immediately.
        /// </summary>
        public bool IsActive => camera != null && !camera.Shake.Ended;
    }
}
