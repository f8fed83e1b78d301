using System;
using Franca;

namespace RalsaFen.Scenes.Actions
{
    /// <summary>
    /// Locks the camera and pans it; the camera stays locked after this ends until a CameraUnlock
    /// runs.
    /// </summary>
    public class CameraMove : ISceneAction
    {
        /// <summary>
        /// The real-time that the current move will end at.
        /// </summary>
        private TimeSpan lerpEndTime;

        // Target X and Y (see constructor about what these mean)
        private Vector2 pos;

        /// <summary>
        /// If true, center the camera on the point instead of just moving to it.
        /// </summary>
        private bool center;

        /// <summary>
        /// How long the lerp should take
        /// </summary>
        private TimeSpan lerpTime;

        /// <summary>
        /// Creates a new lerp on the camera.
        /// </summary>
        /// <param name="x">X or center depending on bool "center"</param>
        /// <param name="y">Y or center depending on bool "center"</param>
        /// <param name="center">If true, the point (x, y) will be the center of the camera. If false, the camera will pan so that it starts at (x, y)</param>
        /// <param name="lerpSeconds">Duration of lerp in seconds.</param>
        public CameraMove(double x, double y, bool center, double lerpSeconds) : this(x, y, center, TimeSpan.FromSeconds(lerpSeconds))
        { }

        /// <summary>
        /// Creates a new lerp on the camera.
        /// </summary>
        /// <param name="x">X or center depending on bool "center"</param>
        /// <param name="y">Y or center depending on bool "center"</param>
        /// <param name="center">If true, the point (x, y) will be the center of the camera. If false, the camera will pan so that it starts at (x, y)</param>
        /// <param name="lerpTime">Duration of lerp.</param>
        public CameraMove(double x, double y, bool center, TimeSpan lerpTime)
        {
            // Provisional end time; OnStart sets it again so time spent waiting before the action
            // starts does not shorten or skip its wait.
            this.lerpEndTime = Time.Real + lerpTime;
            this.pos = new Vector2(x, y);
            this.center = center;
            this.lerpTime = lerpTime;
        }

        public void Render(SpriteBatch batch) { }

        public void Update() { }

        public void UpdateCamera(GameRenderer renderer) { }

        public virtual void OnStart()
        {
            this.lerpEndTime = Time.Real + lerpTime;
            if (Core.CurrentMode is IRenderProvider scene)
            {
                // Lock comes before the pan so ordinary camera follow does not fight the lerp.
                scene.Renderer.Camera.Lock();

                if (center)
                {
                    scene.Renderer.Camera.CenterOn(pos.X, pos.Y, lerpTime: lerpTime);
                }
                else
                {
                    scene.Renderer.Camera.Set(pos.X, pos.Y, lerpTime: lerpTime);
                }
            }
        }

        /// <summary>
        /// At the end of this action, do not do anything (camera should remain locked)
        /// </summary>
        public virtual void OnEnd() { }

        /// <summary>
        /// Uses real time, so the wait is not stretched or halted by game-time scaling; the
        /// camera's own lerp may still run on its own clock.
        /// </summary>
        public bool IsActive => Time.Real <= lerpEndTime;
    }
}
