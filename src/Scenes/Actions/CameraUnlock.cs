using System;
using Franca;

namespace RalsaFen.Scenes.Actions
{
    /// <summary>
    /// Triggers the unlock in the constructor, not in OnStart, so the camera starts returning as
    /// soon as the step is built, even before its turn.
    /// </summary>
    public class CameraUnlock : ISceneAction
    {
        /// <summary>
        /// The real-time that the current move will end at.
        /// </summary>
        private TimeSpan lerpEndTime;

        /// <summary>
        /// Unlocks the camera, lerping back over the given duration.
        /// </summary>
        /// <param name="lerpSeconds">Duration of lerp in seconds.</param>
        public CameraUnlock(double lerpSeconds) : this(TimeSpan.FromSeconds(lerpSeconds))
        { }

        /// <summary>
        /// Unlocks the camera, lerping back over the given duration.
        /// </summary>
        /// <param name="lerpTime">Duration of lerp.</param>
        public CameraUnlock(TimeSpan lerpTime)
        {
            this.lerpEndTime = Time.Real + lerpTime;

            if (Core.CurrentMode is IRenderProvider scene && scene.Renderer != null)
                scene.Renderer.Camera.Unlock(lerpTime);
        }

        public void Render(SpriteBatch batch) { }

        public void Update() { }

        public void UpdateCamera(GameRenderer renderer) { }

        public virtual void OnStart() { }

        public virtual void OnEnd() { }

        /// <summary>
        /// Only waits out the lerp duration measured from construction, in real time.
        /// </summary>
        public bool IsActive => Time.Real <= lerpEndTime;
    }
}
