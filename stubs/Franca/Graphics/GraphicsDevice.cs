// Stand-in for the Franca engine's GraphicsDevice, its built-in assets and ClearOptions (a plain device: draws nothing, keeps state).
using System;

namespace Franca
{
    [Flags]
    public enum ClearOptions
    {
        Target = 1,
        Depth = 2,
        DepthBuffer = Depth,
        Stencil = 4,
        All = Target | Depth | Stencil,
    }

    /// <summary>The device's own effects.</summary>
    public class BuiltinAssets
    {
        public Effect BasicEffect { get; } = new Effect();
    }

    /// <summary>
    /// The graphics device of the stand-in window. It draws nothing; it keeps the viewport, the
    /// bound render target and the last clear colour.
    /// </summary>
    public class GraphicsDevice
    {
        private readonly int backBufferWidth;
        private readonly int backBufferHeight;

        public GraphicsDevice(int width, int height)
        {
            this.backBufferWidth = width;
            this.backBufferHeight = height;
            this.Viewport = new Rectangle(0, 0, width, height);
            Default = this;
        }

        /// <summary>The device created last.</summary>
        public static GraphicsDevice Default { get; private set; }

        public Rectangle Viewport { get; set; }

        public int MaxTextureSize => 8192;

        public SpriteFontManager DefaultFontManager { get; set; }

        public BuiltinAssets BuiltinAssets { get; } = new BuiltinAssets();

        /// <summary>The bound render target; null is the window.</summary>
        private RenderTarget renderTarget;

        /// <summary>
        /// Binds a render target (null for the window) until the returned scope is disposed, which
        /// binds the previous target and viewport again. With setViewport the viewport becomes the
        /// target's size.
        /// </summary>
        public IDisposable SetRenderTarget(RenderTarget target, bool setViewport = false)
        {
            var scope = new TargetScope(this, this.renderTarget, this.Viewport);
            this.renderTarget = target;
            if (setViewport)
            {
                this.Viewport = target != null
                    ? new Rectangle(0, 0, target.Width, target.Height)
                    : new Rectangle(0, 0, this.backBufferWidth, this.backBufferHeight);
            }
            return scope;
        }

        public void Clear(Color color = default(Color), ClearOptions options = ClearOptions.All)
        {
        }

        public void Clear(ClearOptions options)
        {
            this.Clear(Color.Transparent, options);
        }

        private class TargetScope : IDisposable
        {
            private readonly GraphicsDevice device;
            private readonly RenderTarget previous;
            private readonly Rectangle viewport;
            private bool disposed;

            public TargetScope(GraphicsDevice device, RenderTarget previous, Rectangle viewport)
            {
                this.device = device;
                this.previous = previous;
                this.viewport = viewport;
            }

            public void Dispose()
            {
                if (this.disposed)
                    return;
                this.disposed = true;
                this.device.renderTarget = this.previous;
                this.device.Viewport = this.viewport;
            }
        }
    }
}
